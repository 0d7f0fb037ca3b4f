using System.Collections;

/// <summary>
/// A startup step run as a coroutine by SVStartupManager once the steps it depends on are done.
/// </summary>
public delegate IEnumerator SVInitializerCoroutine();
