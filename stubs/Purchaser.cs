// Stand-in for the app store (billing, not rebuilt): it answers unpaid, so no purchase completes.
// Only a test's own call to testCompletePurchase completes one.
using UnityEngine;

public class Purchaser : MonoBehaviour
{
    /// <summary>The object whose purchaseComplete hears of a completed purchase.</summary>
    public GameObject callbackObject;

    public void BuyNonConsumable(int productNumber)
    {
        System.Console.WriteLine("store: product " + productNumber + " not bought (unpaid)");
    }

    public void testCompletePurchase(int productNumber)
    {
        callbackObject.SendMessage("purchaseComplete", productNumber);
    }
}
