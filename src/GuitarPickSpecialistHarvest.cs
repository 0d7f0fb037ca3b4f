/*
 * Shows a harvested item: SetToReady looks up the item by id, puts its icon on the item sprite and
 * on a black half-transparent shadow, turns particles on, fades the container in, and then fades
 * the item in. SetToNotReady undoes this in reverse order: item out, container out, particles off.
 * An empty id or an id with no matching item leaves everything hidden.
 */
using UnityEngine;

public class GuitarPickSpecialistHarvest : MonoBehaviour {
	[SerializeField] protected UIWidget _containerWidget;
	[SerializeField] protected UISprite _itemSprite;
	[SerializeField] protected UISprite _shadowSprite;
	[SerializeField] protected GameObject _particleContainer;
	[SerializeField] protected string _particleEffectName;

	/// <summary>
	/// Everything starts hidden so nothing shows until SetToReady finds a valid item.
	/// </summary>
	private void Awake() {
		_containerWidget.alpha = 0;
		_itemSprite.alpha = 0;
		_particleContainer.SetActive(false);
	}
	
	public UISprite GetItemSprite() {
		return _itemSprite;
	}

	public void SetToReady(string itemId) {
		if (!string.IsNullOrEmpty(itemId)) {
			ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemId);
			if (item != null) {
				UIHelper.SetIcon(_itemSprite, item.icon);
				UIHelper.SetIcon(_shadowSprite, item.icon);
				_shadowSprite.color = Color.black;
				_shadowSprite.alpha = 0.5f;
				
				_particleContainer.SetActive(true);
				
				ZTween.FadeTo(_containerWidget.gameObject, 1, 0.5f, ZTween.Ease.Linear, 0, data => {
					EnableItemSprite();
				});
			}
		}
	}
	
	public void SetToNotReady() {
		ZTween.FadeTo(_itemSprite.gameObject, 0, 0.5f, ZTween.Ease.Linear, 0, data => {
			TweenOutContainer();
		});
	}
	
	private void EnableItemSprite() {
		ZTween.FadeTo(_itemSprite.gameObject, 1, 0.5f, ZTween.Ease.Linear, 0, null);
	}
	
	private void TweenOutContainer() {
		ZTween.FadeTo(_containerWidget.gameObject, 0, 0.5f, ZTween.Ease.Linear, 0, data => {
			DisableParticles();
		});
	}
	
	private void DisableParticles() {
		_particleContainer.SetActive(false);
	}
}
