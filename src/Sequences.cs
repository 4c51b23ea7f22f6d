using DG.Tweening;
using UnityEngine;

public class Sequences : MonoBehaviour
{
    public Transform target;

    private void Start()
    {
        Sequence s = DOTween.Sequence(); // Create a Sequence

        s.Append(target.DOMoveY(2, 1)); // Append a Move tween

        s.Join(target.DORotate(new Vector3(0, 135, 0), 1)); // Join a Rotation tween

        s.Append(target.DOScaleY(0.2f, 1)); // Append a Scale tween

        s.Insert(0, target.DOMoveX(4, s.Duration(true)).SetRelative()); // Insert a Move tween at the start position. Use Duration including loops

        s.SetLoops(4, LoopType.Yoyo); // Set the Sequence to loop 4 times
    }
}
