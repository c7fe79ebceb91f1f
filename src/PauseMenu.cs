/*
 * Carries only a flag, hidden from the inspector, that marks the run as over.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    [HideInInspector]
    public bool isFinished;
}
