/*
 * Whenever it is enabled, shows only the sub-panel that matches SpiritsCore.currentScene. It also
 * sets the confirm button's sprites and the label for that scene. Disabling hides every sub-panel
 * and turns the menu buttons back on.
 */
using UnityEngine;

public class CenterPanelController : MonoBehaviour {
	public PoolController poolController;
	public UIButton confirmButton;
	public GameObject deckPanel;
	public GameObject enhancePanel;
	public GameObject evolvePanel;
	public GameObject spiritsSellPanel;
	private UILabel comfirmLebel;

	void OnEnable() {
		this.OpenPanel();
	}

	void OnDisable() {
		this.CloseAllPanel();
		MenuButtonsController.SetMenuButtonActive(true);
	}

	public void OpenPanel() {
		// The confirm label is looked up on the first open and then cached.
		if (this.comfirmLebel == null) {
			this.comfirmLebel = this.confirmButton.GetComponentInChildren<UILabel>();
		}

		// The pool and the confirm button appear for every scene except None. The main option
		// panel appears only for None.
		this.poolController.gameObject.SetActive(SpiritsCore.currentScene != SpiritsCore.CurrentScene.None);
		this.deckPanel.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Deck);
		this.enhancePanel.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Enhance);
		this.evolvePanel.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.Evolve);
		this.spiritsSellPanel.SetActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.SpiritSell);
		this.confirmButton.gameObject.SetActive(SpiritsCore.currentScene != SpiritsCore.CurrentScene.None);
		MenuButtonsController.SetMainOptionPanelActive(SpiritsCore.currentScene == SpiritsCore.CurrentScene.None);
		this.confirmButton.normalSprite = "Share_Btn01_Normal";
		this.confirmButton.disabledSprite = "Share_Btn01_Disable";

		switch (SpiritsCore.currentScene) {
		// For None the label text is left unchanged, because the confirm button is hidden anyway.
		case SpiritsCore.CurrentScene.None:
			break;
		case SpiritsCore.CurrentScene.Deck:
			this.comfirmLebel.text = "確定";
			break;
		case SpiritsCore.CurrentScene.Enhance:
			this.comfirmLebel.text = "開始強化";
			break;
		case SpiritsCore.CurrentScene.Evolve:
			this.comfirmLebel.text = "開始進化";
			break;
		case SpiritsCore.CurrentScene.SpiritSell:
			this.comfirmLebel.text = "出售";
			break;
		}
	}

	public void CloseAllPanel() {
		this.deckPanel.SetActive(false);
		this.enhancePanel.SetActive(false);
		this.evolvePanel.SetActive(false);
		this.spiritsSellPanel.SetActive(false);
	}
}
