/*
 * A GameMenu subclass whose own Start and Update do nothing.
 */
using UnityEngine;
using Rewired;

public class UpgradeMenu : GameMenu
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
