using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour
{
    public Slider playerHealthSlider;
    public GameObject gameOverPanel;

    private IEnumerator Finished()
    {
        // The wreck plays out before the game-over panel covers it.
        yield return new WaitForSeconds(2);

        gameOverPanel.SetActive(true);
    }
}
