/*
 * Extends ISVLocalBlobStorage two ways: coroutine methods that return enumerables to step through,
 * and immediate methods that return nothing.
 */
using System.Collections.Generic;

public interface ISVLocalBlobStorageCoroutine: ISVLocalBlobStorage
{
	IEnumerable<object> ReadContentsFromLocalStorageCoroutine(bool decompress);
	IEnumerable<object> WriteContentsToLocalStorageCoroutine(bool doCopy);
}

public interface ISVLocalBlobStorageImmediate: ISVLocalBlobStorage
{
	void ReadContentsFromLocalStorageImmediate(bool decompress);
	void WriteContentsToLocalStorageImmediate();
}
