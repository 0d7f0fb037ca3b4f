using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches a UI between views. Views are bits (View1 is 1, View2 is 2, View3 is 4, ...), usually
/// named by an enum of the owner (see UIViewControllerEnumAttribute); each object in the list is
/// shown exactly while the current view shares a bit with its mask. ViewChanged is raised after
/// every SetView.
/// </summary>
[Serializable]
public class UIViewController
{
	public const int View1 = 1 << 0;
	public const int View2 = 1 << 1;
	public const int View3 = 1 << 2;
	public const int View4 = 1 << 3;
	public const int View5 = 1 << 4;
	public const int View6 = 1 << 5;
	public const int View7 = 1 << 6;
	public const int View8 = 1 << 7;
	public const int View9 = 1 << 8;
	public const int View10 = 1 << 9;
	public const int View11 = 1 << 10;

	/// <summary>
	/// An object and the views it shows in.
	/// </summary>
	[Serializable]
	public class ViewObject
	{
		public GameObject target;
		public int viewMask;
	}

	public List<ViewObject> viewObjects = new List<ViewObject>();

	private int _currentView;

	public event EventHandler ViewChanged;

	/// <summary>
	/// The view last set (0 before any).
	/// </summary>
	public int CurrentView
	{
		get { return _currentView; }
	}

	public void SetView(int view)
	{
		_currentView = view;
		if (viewObjects != null)
		{
			foreach (ViewObject entry in viewObjects)
			{
				if (entry != null && entry.target != null)
				{
					bool show = (entry.viewMask & view) != 0;
					if (entry.target.activeSelf != show)
					{
						entry.target.SetActive(show);
					}
				}
			}
		}
		if (ViewChanged != null)
		{
			ViewChanged(this, EventArgs.Empty);
		}
	}
}
