  
/*
 * Purchase pop-up with three pack buttons and a CompleteOptionAction step. That step switches the
 * view by hiding the purchase and text widgets and showing the play-next widget.
 */
using UnityEngine;

public class UIPurchaseMenu : MonoBehaviour 
{
    public UIWidget textWidget;
    public UIWidget purchaseWidget;
    public UIWidget playNextWidget;
    
    public void OnBtnClickPurchaseGumptionPack()
    {
        Debug.Log("Press OnBtnClickPurchaseGumptionPack!");

    }

    public void OnBtnClickPurchaseImaginationPack()
    {
        Debug.Log("Press OnBtnClickPurchaseImaginationPack!");

    }

    public void OnBtnClickPurchaseEducationalPack()
    {
        Debug.Log("Press OnBtnClickPurchaseEducationalPack!");
    }

    private void CompleteOptionAction()
    {
        purchaseWidget.gameObject.SetActive(false);
        textWidget.gameObject.SetActive(false);
        playNextWidget.gameObject.SetActive(true);
    }
}
