/*
 * Shows one city improvement slot: the building icon, a mayor-pick badge and a progress bar for
 * the current tier. It subscribes to city changes in Initialize, unsubscribes in Shutdown and
 * redraws on each change. Its button opens a detail view for the improvement.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
  public class CitySlotControl : SelectableObjectControl
  {
    public ImageLoader buildingImage;
    public Slider levelProgress;
    public SpriteRenderer mayorPickSprite;
    public ButtonController selectionButton;

    public ImprovementData improvementData { get { return this.data as ImprovementData; } }

    protected override void Initialize()
    {
      base.Initialize();
      this.selectionButton.onClick.AddListener(OnSelection);
      Game.instance.user.City.callbackContext.onChanges += OnCityChange;
    }

    protected override void Shutdown()
    {
      base.Shutdown();
      this.selectionButton.onClick.RemoveListener(OnSelection);
      Game.instance.user.City.callbackContext.onChanges -= OnCityChange;
    }

    private void OnSelection()
    {
      ViewDetail viewDetail = Game.instance.views.ViewCreate<ViewDetail>();
      // The detail view treats the improvement as maxed when its uid is not among the city's next
      // improvements.
      viewDetail.isMaxed = !Game.instance.user.City.nextImprovementsUid.Contains(this.improvementData.uid);
      viewDetail.building = this.improvementData;
      viewDetail.ViewShow();
    }

    private void OnCityChange(object sender, CallbackArgs e)
    {
      this.UpdateUI();
    }

    protected override void OnUpdateUI()
    {
      if (this.improvementData != null)
      {
        bool isMayor = this.improvementData.family == Game.instance.user.City.mayorPick;
        if (isMayor)
        {
          // The badge is swapped for an invisible sprite rather than hidden.
          this.mayorPickSprite.sprite = Game.instance.assets.GetTexture("icon_mayor");
        }
        else 
        {
          this.mayorPickSprite.sprite = Game.instance.assets.GetInvisibleTexture();
        }

        this.buildingImage.LoadAsync("icon_building_" + this.improvementData.family);

        var previousImprovement = Game.instance.user.City.GetPreviousImprovementData(this.improvementData);
        this.levelProgress.minValue = 0;
        // The bar spans only this tier. With a previous tier at 100 and this one at 250, it runs
        // from 0 to 150, and an investment of 160 fills it to 60. With no previous tier, the whole
        // amount and the raw investment are used.
        this.levelProgress.maxValue = previousImprovement == null ? this.improvementData.amount : this.improvementData.amount - previousImprovement.amount;
        if (previousImprovement != null && Game.instance.user.City.investments.ContainInvestment(this.improvementData.family))
        {
          this.levelProgress.value = Game.instance.user.City.investments.GetInvestment(this.improvementData.family) - previousImprovement.amount;
        }
        else if (Game.instance.user.City.investments.ContainInvestment(this.improvementData.family))
        {
          this.levelProgress.value = Game.instance.user.City.investments.GetInvestment(this.improvementData.family);
        }
        else
        {
          // Families with no investment show an empty bar.
          this.levelProgress.value = 0;
        }
      }
    }
  }
}
