using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pages data into a streaming scroll list from its ISVStreamingScrollPanel; a fetch answers
/// through FetchDataCallback with one page of items (fewer than asked for at the end).
/// </summary>
public class SVStreamingScrollPanelDataManager : MonoBehaviour
{
	public delegate void FetchDataCallback(List<object> pageData);
}
