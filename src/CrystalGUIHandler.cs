/*
 * Holds a left and a right crystal count label. Both are hidden on spawn until each Enable method
 * turns its label on, and the Update methods write the given count as text.
 */
using UnityEngine.UI;
using UnityEngine;

public class CrystalGUIHandler : MonoBehaviour {
    [SerializeField]
    private Text leftCrystalText;

    [SerializeField]
    private Text rightCrystalText;

    public void EnableLeftCrystals() {
        leftCrystalText.enabled = true;
    }

    public void EnableRightCrystals() {
        rightCrystalText.enabled = true;
    }

    public void UpdateLeftCrystals(int count) {
        leftCrystalText.text = count.ToString();
    }

    public void UpdateRightCrystals(int count) {
        rightCrystalText.text = count.ToString();
    }

    private void OnSpawned() {
        leftCrystalText.enabled = false;
        rightCrystalText.enabled = false;

        // Only on floor 0 are both labels preset to the stored total; on later floors they keep
        // their last text.
        if (GameCoordinator.Instance.currentFloor == 0) {
            leftCrystalText.text = CurrencyContainer.Instance.totalCrystalCount.ToString();
            rightCrystalText.text = CurrencyContainer.Instance.totalCrystalCount.ToString();
        }
    }
}
