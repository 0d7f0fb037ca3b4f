/*
 * Fills in and runs a purchase confirmation dialog that shows a coin cost and, optionally, one
 * building prerequisite. Callers get an instance from OpenGenericPrereqPurchaseDialog and then
 * call Setup. Setup fills the labels and chooses between the default panel and the prerequisite
 * panel. It also stores success and cancel callbacks keyed by target object. DialogStart wires the
 * buttons so that purchase and cancel each invoke every stored callback of their kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Dravalin.ZLocalization;
using UnityEngine;

public class GenericPrereqPurchaseDialog : CityUIDialog
{
  /// <summary>
  /// The key is chosen by two tests: whether the prerequisite proto is upgradeable, and whether the
  /// required count is above one.
  /// </summary>
  const string PRE_REQ_BUILDING_SIMPLE_SINGLE_KEY = "CostPreReq_SimpleBuildingPreReq_Single";
  const string PRE_REQ_BUILDING_SIMPLE_PLURAL_KEY = "CostPreReq_SimpleBuildingPreReq_Plural";
  const string PRE_REQ_BUILDING_SINGLE_KEY = "CostPreReq_BuildingPreReq_Single";
  const string PRE_REQ_BUILDING_PLURAL_KEY = "CostPreReq_BuildingPreReq_Plural";

  [SerializeField]
  protected SVButtonCallDelegate _purchaseButton;
  [SerializeField]
  protected SVButtonCallDelegate _closeButton;
  [SerializeField]
  protected SVButtonCallDelegate _cancelButton;

  [SerializeField]
  protected UILabel _headerTextLabel;
  [SerializeField]
  protected UILabel _purchaseButtonLabel;
  [SerializeField]
  protected UILabel _cancelButtonLabel;

  [SerializeField]
  protected GameObject _defaultGroup;
  [SerializeField]
  protected UILabel _subHeaderTextLabel;

  [SerializeField]
  protected GameObject _preReqGroup;
  [SerializeField]
  protected UILabel _preReqSubHeaderTextLabel;
  [SerializeField]
  protected UILabel _preReqDescriptionLabel;
  [SerializeField]
  protected UISprite _preReqCheckBox;
  [SerializeField]
  protected CityUI3DModelContainer _preReqModelContainer;

  [SerializeField]
  protected UILabel _coinCostLabel;

  private IProtoRequirement _preReqs;

  /// <summary>
  /// A key in _successCallbacks makes later Setup calls for that object return early, so each
  /// object registers its callbacks at most once.
  /// </summary>
  private Dictionary<GameObject, System.Action> _successCallbacks = new Dictionary<GameObject, System.Action>();
  private Dictionary<GameObject, System.Action> _cancelCallbacks = new Dictionary<GameObject, System.Action>();

  protected override void DialogStart()
  {
    if (_purchaseButton != null)
    {
      _purchaseButton.Clicked += OnPurchaseClicked;
    }

    if (_closeButton != null)
    {
      _closeButton.Clicked += OnCancelClicked;
    }

    if (_cancelButton != null)
    {
      _cancelButton.Clicked += OnCancelClicked;
    }

    // The base dialog's cancel path runs the same callbacks as the close and cancel buttons.
    CancelDelegate = () => { OnCancelClicked(this, EventArgs.Empty); };
  }

  private void OnPurchaseClicked(object sender, EventArgs e)
  {
    // Runs the callbacks for every target set up on this instance, not only the latest one.
    foreach (System.Action a in _successCallbacks.Values)
    {
      a.Invoke();
    }

    _purchaseButton.enabled = false;
    SVToaster.DismissAllToasters();
  }

  private void OnCancelClicked(object sender, EventArgs e)
  {
    foreach (System.Action a in _cancelCallbacks.Values)
    {
      a.Invoke();
    }
  }

  /// <summary>
  /// targetObject must be non-null because it becomes a dictionary key. costs must hold exactly one
  /// entry for the coin label to be set. Labels are overwritten by each new target, but the
  /// callbacks accumulate.
  /// </summary>
  public void Setup(string textBody, string textHeader, ProtoItemAmount[] costs, IProtoRequirement preReqs, GameObject targetObject, System.Action callback, System.Action cancelCallback = null)
  {
    // If we have already constructed with this object earlier, than this callback is irrelevant

    if (_successCallbacks.ContainsKey(targetObject))
    {
      return;
    }

    _headerTextLabel.text = textHeader;
    _preReqs = preReqs;

    _successCallbacks.Add(targetObject, callback);

    if (cancelCallback != null)
    {
      _cancelCallbacks.Add(targetObject, cancelCallback);
    }

    // With two costs, for example, the coin label keeps its previous text and only an error is
    // logged.
    if (costs.Count() == 1)
    {
      _coinCostLabel.text = costs[0].amount.ToString();
    }
    else
    {
      Debug.LogError("This dialog currently only supports a coin cost! Errorz");
    }

    if (_preReqs != null)
    {
      _defaultGroup.SetActive(false);
      _preReqGroup.SetActive(true);

      _preReqSubHeaderTextLabel.text = textBody;

      if (_preReqs.Kind == PreReqKind.Building)
      {
        ProtoData protoPreReq = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(_preReqs.Id);

        if (protoPreReq != null)
        {
          string preReqDesc = null;
          // If the proto is not an IProtoCityPrefab, the `as` cast passes null.
          _preReqModelContainer.SetUI3DModelIcon(protoPreReq as IProtoCityPrefab);
          ProtoData protoBuildingPreReq = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(_preReqs.Id);

          if (protoBuildingPreReq is IProtoUpgradeable)
          {
            IProtoUpgradeable upgradeableProto = protoBuildingPreReq as IProtoUpgradeable;
            // A count of 3 uses the plural key with the count and level. A count of 1 or 0 falls
            // to the single key.
            if (_preReqs.Count > 1)
            {
              preReqDesc = LocHelper.T2Dialog(PRE_REQ_BUILDING_PLURAL_KEY, "count", _preReqs.Count, "buildingLevel", upgradeableProto.level, "preReq", protoBuildingPreReq.GetItemNameToken());
            }
            else
            {
              preReqDesc = LocHelper.T2Dialog(PRE_REQ_BUILDING_SINGLE_KEY, "buildingLevel", upgradeableProto.level, "preReqName", protoBuildingPreReq.GetItemName());
            }
          }
          else
          {
            if (_preReqs.Count > 1)
            {
              preReqDesc = LocHelper.T2Dialog(PRE_REQ_BUILDING_SIMPLE_PLURAL_KEY, "count", _preReqs.Count, "preReq", protoBuildingPreReq.GetItemNameToken());
            }
            else
            {
              preReqDesc = LocHelper.T2Dialog(PRE_REQ_BUILDING_SIMPLE_SINGLE_KEY, "preReq", protoBuildingPreReq.GetItemNameToken());
            }
          }
          _preReqDescriptionLabel.text = preReqDesc;
        }
      }

      // The checkbox sprite is visible only while the requirement is met.
      _preReqCheckBox.enabled = _preReqs.Met();

    }
    else
    {
      _defaultGroup.SetActive(true);
      _preReqGroup.SetActive(false);
      _subHeaderTextLabel.text = textBody;
    }

    _purchaseButtonLabel.text = Wellezo.Dravalin.ZLocalization.ZLoc.T("Dialogs", "Purchase");
    _cancelButtonLabel.text = Wellezo.Dravalin.ZLocalization.ZLoc.T("Dialogs", "Cancel");

    // An unmet prerequisite blocks purchase by disabling the BoxCollider found on the purchase
    // button or one of its parents.
    if (_preReqs != null && !_preReqs.Met())
    {
      BoxCollider buttonCollider = _purchaseButton.GetComponentInParent<BoxCollider>();
      buttonCollider.enabled = false;
    }
  }

  public static GenericPrereqPurchaseDialog OpenGenericPrereqPurchaseDialog()
  {
    // Returns null, after logging an error, when the dialog cannot be opened.
    GenericPrereqPurchaseDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<GenericPrereqPurchaseDialog>("GenericPrereqPurchaseDialog");
    if (dialog != null)
    {
      return dialog;
    }
    else
    {
      Debug.LogError("Unable to open generic prereq purchase dialog.");
      return null;
    }
  }
}
