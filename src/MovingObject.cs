/*
 * Base for kinematic movers: it caches the Rigidbody2D in Awake and calls ComputeMovementDirection
 * every Update, which does nothing here. Subclasses set moveDirection there and must call base
 * when they override Awake or Update.
 */
using UnityEngine;

//Describes the movement direction for rigidbody kinematic objects. Moving objects tend to have colliders too.

public class MovingObject : MonoBehaviour
{
    protected Rigidbody2D rb2d;

    [Header("Movement")]
    [Tooltip("In grid units/second")]
    public float movementSpeed = 5f;

    [HideInInspector]
    public Vector2 moveDirection = Vector2.zero;

    protected virtual void Awake()
    {
        rb2d = GetComponent<Rigidbody2D>();
    }

    protected virtual void Update()
    {
        ComputeMovementDirection();
    }

    protected virtual void ComputeMovementDirection() { }

    
}
