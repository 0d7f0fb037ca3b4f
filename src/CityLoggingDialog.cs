/*
 * Shows the manager's buffered logs as a scrollable list of cards, with a search filter, type
 * checkboxes, a details pane and an email button. Awake takes CityLoggingManager.Instance, creates
 * the state collections and wires the button events, and OnDestroy unwires them. Every filter
 * change goes through ReloadLogs, which clears the details, destroys all cards and queries GetLogs
 * again with the current count, checked types and search text. Each card is keyed by "CityLog_"
 * plus its log's tick timestamp, and that key links _loadedLoggingCardDict (visuals) to _uiLogDict
 * (log data), so a clicked card can find its message.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CityLoggingDialog : MonoBehaviour, ILoggingCardListener
{
	private const string EMAIL_SUBJECT = "Logs sent from in game console";
	
	[SerializeField] protected UIInput _searchBox;
	
	[SerializeField] protected SVButtonCallDelegate _warningCheckDelegate;
	[SerializeField] protected SVButtonCallDelegate _errorCheckDelegate;
	[SerializeField] protected UISprite _warningCheckSprite;
	[SerializeField] protected UISprite _errorCheckSprite;
	
	[SerializeField] protected UITable _logCardTable;
	[SerializeField] protected GameObject _cityLoggingCardPrefab;
	[SerializeField] protected UIScrollView _cardDragPanel;
	[SerializeField] protected UIDragScrollView _cardDragPanelContents;
	
	[SerializeField] protected UILabel _detailsHeader;
	[SerializeField] protected UIScrollView _detailDragPanel;	
	[SerializeField] protected UILabel _detailsLabel;
	
	[SerializeField] protected SVButtonCallDelegate _searchButtonDelegate;
	[SerializeField] protected SVButtonCallDelegate _emailButtonDelegate;
	
	/// <summary>
	/// Upper limit on matching logs requested per load; OnLogCount changes it, but the new value
	/// only takes effect at the next reload.
	/// </summary>
	private int _logCount = 100;
	
	private CityLoggingManager _clm;
	private Dictionary<string, CityLogMessage> _uiLogDict;
	private Dictionary<string, CityLoggingCard> _loadedLoggingCardDict;
	
	private CityLoggingCard _selectedCard;
	
	/// <summary>
	/// Log types passed to GetLogs. It starts empty, so the load in Awake matches nothing and no
	/// cards appear until a checkbox is toggled. Only Warning, Error and Exception are ever added,
	/// so plain Log entries are never listed.
	/// </summary>
	private List<LogType> _checkedTypes;
	
	private void LoadLogs(string searchString = "")
	{
		List<CityLogMessage> logs = _clm.GetLogs(_logCount, _checkedTypes, searchString);
		
		logs.Sort((a,b) => a.CompareTo(b));
		
		foreach (CityLogMessage log in logs)
		{
			LoadLog(log);
		}
	}
	
	private void UnloadLogs()
	{
		// _uiLogDict is replaced after the loop rather than edited inside it, because changing a
		// Dictionary while enumerating it throws.
		foreach (CityLogMessage log in _uiLogDict.Values)
		{
			UnloadLog(log);
		}
		
		_uiLogDict = new Dictionary<string, CityLogMessage>();
	}
	
	private void ReloadLogs(string searchString = "")
	{
		_detailsHeader.text = string.Empty;
		_detailsLabel.text = string.Empty;
		
		UnloadLogs();
		LoadLogs(searchString);
	}
	
	private void UnloadLog(CityLogMessage log)
	{
        // Must build the same key as LoadLog; a log with no loaded card would make the lookup
        // below throw KeyNotFoundException.
        string name = "CityLog_" + log.Time.Ticks;
		CityLoggingCard card = _loadedLoggingCardDict[name];
        card.transform.parent = null;
        // DestroyImmediate removes the card now rather than at frame end, so the old cards are
        // gone before the following LoadLogs fills and repositions the table.
        DestroyImmediate(card.gameObject);

		_loadedLoggingCardDict.Remove(name);
	}
	
	private void LoadLog(CityLogMessage log)
    {
        // Ticks are unique per log because OnLogCallback in the manager pushes each timestamp at
        // least one tick past the previous one; a repeated key would make the Dictionary.Add calls
        // below throw.
        string name = "CityLog_" + log.Time.Ticks;

		GameObject cityLogCard = (GameObject)Instantiate(_cityLoggingCardPrefab);
		
		cityLogCard.transform.parent = _logCardTable.transform;
		// Scale and position are reset after parenting so the card is laid out in the table's own
		// space.
		cityLogCard.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		cityLogCard.transform.localPosition = Vector3.zero;
		
		cityLogCard.name = name;
		
		CityLoggingCard cityLogCardScript = cityLogCard.GetComponent<CityLoggingCard>();
		cityLogCardScript.SetText(log.Message);
		
		cityLogCardScript.AddUIForwardEvents(_cardDragPanelContents);
		cityLogCardScript.SetListener(this);
		cityLogCardScript.Name = name;
		
		// Add visuals to UI
		_loadedLoggingCardDict.Add(name, cityLogCardScript);
		
		// Add logic reference
		_uiLogDict.Add(name, log);
		
		// The table is re-laid out and scrolled to its far end (drag amount 1,1) after each added
		// card.
		_logCardTable.Reposition();
		
		_cardDragPanel.SetDragAmount(1.0f, 1.0f, false);
	}
	
	/// <summary>
	/// Toggles Warning in the filter and its check mark, then reloads with no search text, so any
	/// active search is dropped.
	/// </summary>
	private void OnWarningCheckClicked(object sender, EventArgs e)
	{
		if (_checkedTypes.Contains(LogType.Warning))
		{
			_checkedTypes.Remove(LogType.Warning);
			_warningCheckSprite.gameObject.SetActive(false);
		}
		else
		{
			_checkedTypes.Add(LogType.Warning);
			_warningCheckSprite.gameObject.SetActive(true);
		}
		
		ReloadLogs();
	}
	
	/// <summary>
	/// Error and Exception share one checkbox and are always added or removed together.
	/// </summary>
	private void OnErrorCheckClicked(object sender, EventArgs e)
	{
		if (_checkedTypes.Contains(LogType.Error))
		{
			_checkedTypes.Remove(LogType.Error);
			_checkedTypes.Remove(LogType.Exception);
			_errorCheckSprite.gameObject.SetActive(false);
		}
		else
		{
			_checkedTypes.Add(LogType.Error);
			_checkedTypes.Add(LogType.Exception);
			_errorCheckSprite.gameObject.SetActive(true);
		}
		
		ReloadLogs();
	}
	
	public void OnSearch(string input)
	{
		ReloadLogs(input);
	}
	
	public void OnSearchButtonClicked(object sender, EventArgs e)
	{
		// The search text is read from the input's label.
		ReloadLogs(_searchBox.label.text);
	}
	
	/// <summary>
	/// The email is built only from the logs currently shown, not from the manager's whole buffer,
	/// each one formatted by ConvertLogToString.
	/// </summary>
	public void OnEmailButtonClicked(object sender, EventArgs e)
	{
		string emailBody = string.Empty;
		
		List<CityLogMessage> logs = new List<CityLogMessage>();
		logs.AddRange(_uiLogDict.Values);
		
		logs.Sort((a,b) => a.CompareTo(b));
		
		foreach (CityLogMessage log in logs)
		{
			emailBody += CityLoggingManager.Instance.ConvertLogToString(log);
		}
		
		CityLoggingManager.Instance.EmailToQA(emailBody, EMAIL_SUBJECT);
	}
	
	public void OnLogCount(string input)
	{
		int count = 0;
		
		// Non-numeric input leaves the count unchanged; a zero or negative count makes GetLogs log
		// an error and return no logs.
		if (int.TryParse(input, out count))
		{
			_logCount = count;
		}
	}
	
	// ILoggingCardListener
	public void OnLoggingCardClick(CityLoggingCard card)
	{
		// card.Name holds the same CityLog_ key that LoadLog set.
		CityLogMessage log = _uiLogDict[card.Name];
		
		string header = string.Empty;
		string detailStr = string.Empty;
		
		header += "Timestamp  : " + log.Time.ToString().PadLeft(4) + "\n";
		header += "Message      : " + log.Message.PadLeft(4) + "\n\n";

        // An empty or whitespace-only stack trace is replaced by a placeholder message.
        detailStr += (log.StackTrace.Trim() != string.Empty) ? log.StackTrace : "stack unavailable! D;";
		
		// set the details
        _detailDragPanel.ResetPosition();
		_detailsHeader.text = header;
		_detailsLabel.text = detailStr;
		
		// The previous card is deselected so only one card shows as selected.
		if (_selectedCard != null)
		{
			_selectedCard.SetSelected(false);
		}
		
		_selectedCard = card;
		
		card.SetSelected(true);
		_detailDragPanel.ResetPosition();
	}
	
	private void Awake()
	{
		_clm = CityLoggingManager.Instance;
		
		_uiLogDict = new Dictionary<string, CityLogMessage>();
		_loadedLoggingCardDict = new Dictionary<string, CityLoggingCard>();
		
		_checkedTypes = new List<LogType>();
		
		// Each button delegate is optional; null ones are skipped here and in OnDestroy.
		if (_searchButtonDelegate != null)
		{
			_searchButtonDelegate.Clicked += OnSearchButtonClicked;
		}
		
		if (_emailButtonDelegate != null)
		{
			_emailButtonDelegate.Clicked += OnEmailButtonClicked;
		}
		
		if (_warningCheckDelegate != null)
		{
			_warningCheckDelegate.Clicked += OnWarningCheckClicked;
		}
		
		if (_errorCheckDelegate != null)
		{
			_errorCheckDelegate.Clicked += OnErrorCheckClicked;
		}
		
		LoadLogs();
	}
	
	private void OnDestroy()
	{
		_uiLogDict.Clear();
		_loadedLoggingCardDict.Clear();
		
		_checkedTypes.Clear();
		
		if (_searchButtonDelegate != null)
		{
			_searchButtonDelegate.Clicked -= OnSearchButtonClicked;
		}
		
		if (_emailButtonDelegate != null)
		{
			_emailButtonDelegate.Clicked -= OnEmailButtonClicked;
		}
		
		if (_warningCheckDelegate != null)
		{
			_warningCheckDelegate.Clicked -= OnWarningCheckClicked;
		}
		
		if (_errorCheckDelegate != null)
		{
			_errorCheckDelegate.Clicked -= OnErrorCheckClicked;
		}
	}
}
