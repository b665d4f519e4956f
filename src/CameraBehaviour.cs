using System.Collections;
using UnityEngine;

/// <summary>
/// The lobby camera, which moves between the scene's positions (roulette, island, attack, theft,
/// bonus, coliseum). CurrentPosition is the position it is at or moving to; IsInAnimation stays
/// true for the MOVE_TIME of a move, and the forms wait for it to clear before they show or hide.
/// </summary>
class CameraBehaviour : MonoBehaviour
{
    private const float MOVE_TIME = 1f;

    public static CameraBehaviour Instance;

    private Animator animator;
    private Coroutine moveRoutine;

    public CameraPositions CurrentPosition { get; private set; } = CameraPositions.Roulette;

    public bool IsInAnimation { get; private set; }

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void MoveTo(CameraPositions position)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }

        CurrentPosition = position;
        IsInAnimation = true;

        if (animator != null)
        {
            animator.SetTrigger(position.ToString());
        }

        moveRoutine = StartCoroutine(Move());
    }

    private IEnumerator Move()
    {
        yield return new WaitForSeconds(MOVE_TIME);
        IsInAnimation = false;
        moveRoutine = null;
    }
}
