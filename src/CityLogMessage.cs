/*
 * Read-only record of one log entry (text, Unity log type, time, stack trace), ordered by time and
 * printable as one line.
 */
using UnityEngine;
using System.Collections;
using System;

public class CityLogMessage 
{
    private string _message;
    private string _stackTrace;
    private LogType _type;
    private DateTime _time;

    public CityLogMessage(string message, LogType type, DateTime time, string stackTrace = "No Stack Trace Available")
    {
        _message = message;
        _stackTrace = stackTrace;
        _type = type;
        _time = time;
    }

    public string Message {get { return _message; }}
    public string StackTrace {get { return _stackTrace; }}
    public LogType Type {get { return _type; }}
    public DateTime Time {get { return _time; }}

    //comparers for sorting
    public int CompareTo(CityLogMessage b)
    {
        // Earlier messages compare as negative, so they sort first.
        DateTime thisTime = this.Time;
        DateTime otherTime = b.Time;
        return DateTime.Compare(thisTime, otherTime);
    }

    public override string ToString()
    {
        // Joins fields with spaces and ends with a newline, so entries can be appended straight
        // into one log text.
        return _time + " " + _type + " " + _message + " " + _stackTrace + "\n";
    }
}
