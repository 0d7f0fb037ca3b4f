/*
 * Supplies a conversation message's text and a string-keyed metadata dictionary.
 */
using System.Collections.Generic;

namespace SimCity
{
	public interface IGetConversationMessageData
	{
		string GetText();
		Dictionary<string,object> GetMetadata();
	}
}
