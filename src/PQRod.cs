using UnityEngine;

public class PQRod : MonoBehaviour
{
    public void RaiseRod()
    {
        GetComponent<Animator>().SetTrigger("Attack");
    }

    public void Reset()
    {
        GetComponent<Animator>().SetTrigger("Reset");
    }
    
    public void Death()
    {
        // There are left/right facing rod Dead sprites that we could set, but if the origin 
        // is too far out from the left/right the boss, it will "fall" through the animtion
        // because the targeting node is under a wall. Therefore, if the origin is to the left
        //  of the middle point of the room, it should work, and be consistent with the left/right facing art.
        if(transform.position.x < 2)
        {
            // The 2 is a room x coordinate taken as the middle point, per the comment above.
            GetComponent<Animator>().SetTrigger("DeadLeft");
        }
        else
        {
            GetComponent<Animator>().SetTrigger("DeadRight");
        }
    }

    /// <summary>
    /// Animation event; moves the fallen rod to the BelowPlayer sorting layer so it draws under the
    /// player.
    /// </summary>
    public void RodOnGround()
    {
        GetComponent<SpriteRenderer>().sortingLayerName = "BelowPlayer";
    }
}
