/*
 * Makes extra widgets follow this button's state. OnInit records each widget's starting color and,
 * for labels, its outline color. SetState then tweens them back to those colors on Normal, or to
 * their disabled colors on Disabled.
 */
using UnityEngine;
using System;

public class CityUIButton : UIButton
{	
	[Serializable]	public class ButtonWidget
	{
		public UIWidget buttonWidget;
		
		/// <summary>
		/// Captured in OnInit from the live widget, so it is not saved with the scene.
		/// </summary>
		[NonSerialized]	public Color mNormalColor;
		[NonSerialized]	public Color mNormalStrokeColor; // Only valid for UILabels
		
		public Color disabledColor = Color.grey;
		public Color disabledStrokeColor = Color.black;
		
		public UILabel buttonLabel
		{
			get
			{
				return buttonWidget as UILabel;
			}
		}
	}
	
	[SerializeField]
	protected ButtonWidget[] _buttonWidgets;
	
	protected override void OnInit ()
	{
		base.OnInit ();
		
		if (_buttonWidgets != null)
		{
			foreach (ButtonWidget bW in _buttonWidgets)
			{
				if (bW != null && bW.buttonWidget != null)
				{
					bW.mNormalColor = bW.buttonWidget.color;
					
					if (bW.buttonLabel != null)
					{
						bW.mNormalStrokeColor = bW.buttonLabel.effectColor; 
					}
				}
			}
		}
	}
	
	public override void SetState (State state, bool immediate)
	{
		base.SetState (state, immediate);
		
		if (_buttonWidgets != null)
		{
			foreach (ButtonWidget bW in _buttonWidgets)
			{
				if (bW != null)
				{
					// Only Normal and Disabled change these widgets; other states leave their
					// colors as they are.
					switch (state)
					{
						case UIButtonColor.State.Normal:
							SetColors (bW, bW.mNormalColor, bW.mNormalStrokeColor, immediate);
							break;
						
						case UIButtonColor.State.Disabled:
							SetColors (bW, bW.disabledColor, bW.disabledStrokeColor, immediate);
							break;
					}
				}
			}
		}
	}
	
	protected void SetColors (ButtonWidget element, Color mainColor, Color strokeColor, bool immediate)
	{
		if (element != null && element.buttonWidget != null)
		{
			TweenColor tc2 = null;
			tc2 = TweenColor.Begin (element.buttonWidget.gameObject, duration, mainColor);
			
			// Jumping the tween to its target and disabling it applies the color in one frame
			// instead of over duration.
			if (immediate && tc2 != null)
			{
				tc2.value = tc2.to;
				tc2.enabled = false;
			}

			if (element.buttonLabel != null)
			{
				// The outline color is set at once, not tweened.
				element.buttonLabel.effectColor = strokeColor; 
			}
		}
	}
}
