/*
 * Shows one guild member's stats in labels, builds a mini profile for that member once, and can
 * route presses and drags on its colliders to a shared scroll hit zone.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.GuildsModelV2;
using Wellezo.Core.Util;

public class GuildMemberCard : GuildCommonPlayerCard
{
    public GameObject IsLeaderIcon;
    public UILabel LevelLabel;
    public UILabel PopulationLabel;
    public UILabel DonatedLabel;
    public UILabel ReceivedLabel;
    public UILabel TrophiesLabel;
    public UILabel RankLabel;
    public SVDialog SubPanelPrefab;
    public GameObject MiniContextPrefab;
    public GameObject MiniContextAnchor;

    public UISprite IconClub;
    public MiniProfile miniProfile;
    public GameObject miniProfileContainer;

    private MiniProfile _miniProfileUI;

    public bool DisableButtons {
        get {
            return _disableButtons;
        }
        set {
            _disableButtons = value;
        }
    }

    private bool _disableButtons = false;

    public Action MoreOptionsClosed = null;

    protected override void OnDestroy()
	{
		base.OnDestroy();
	}

    /// <summary>
    /// Numbers are written as invariant-culture text so they read the same under any locale;
    /// IsLeaderIcon, RankLabel and IconClub are optional, while the other labels must be assigned.
    /// </summary>
    protected override void Refresh()
    {
        if(IsLeaderIcon != null)
        {
            IsLeaderIcon.SetActive(IsLeader);
        }

        LevelLabel.text = WellezoConvert.ToStringInvariant(Level);

        if (RankLabel != null){
            RankLabel.text = WellezoConvert.ToStringInvariant(Rank);
        }

        PopulationLabel.text = WellezoConvert.ToStringInvariant(Population);
        DonatedLabel.text = WellezoConvert.ToStringInvariant(Donated7Days);
        ReceivedLabel.text = WellezoConvert.ToStringInvariant(Received7Days);
        TrophiesLabel.text = WellezoConvert.ToStringInvariant(Trophies);

        if (IconClub != null)
        {
            IconClub.spriteName = _guild.BannerIcon;
        }

        //Setup min. profile:
        if (_miniProfileUI == null) { 
            // The mini profile is built only on the first Refresh and keeps the PlayerId it was
            // set up with; later refreshes do not rebuild it.
            _miniProfileUI = NGUITools.AddChild(miniProfileContainer, miniProfile.gameObject).GetComponent<MiniProfile>();
            _miniProfileUI.SetupWithPlayer(this.PlayerId, false, false, false, true);
        }
    }

    /// <summary>
    /// This method adds UIForwardEvents components to all colliders found in this script and its children.
    /// You assign the hit zone, and many colliders for the same panel can be wired to the same hit zone.
    /// </summary>
    public void SetScrollableHitZone(GameObject hitZone)
    {
        if(hitZone != null)
        {
            // Only active BoxColliders on this object and its children are found; each gets a new
            // UIForwardEvents sending press and drag to hitZone, so a second call adds a second
            // forwarder per collider.
            BoxCollider[] colliders = GetComponentsInChildren<BoxCollider>();
            foreach(BoxCollider collider in colliders)
            {
                UIForwardEvents fe = collider.gameObject.AddComponent<UIForwardEvents>();
                fe.onPress = fe.onDrag = true;
                fe.target = hitZone;
            }
        }
    }
}
