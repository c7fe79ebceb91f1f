using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public float shakeTime = 1f;

    private float shakeR;
    private float shakeY;
    private float timeLeft;
    private Quaternion restRotation;

    private void Start()
    {
        restRotation = transform.rotation;
    }

    public void setShakeR(float amount)
    {
        shakeR = amount;
        timeLeft = shakeTime;
    }

    public void setShakeY(float amount)
    {
        shakeY = amount;
        timeLeft = shakeTime;
    }

    private void Update()
    {
        if (timeLeft <= 0)
        {
            return;
        }

        // The swing fades with the time left, so the camera is back at rest when the shake ends.
        timeLeft -= Time.deltaTime;
        float fade = Mathf.Clamp(timeLeft / shakeTime, 0, 1);
        transform.rotation = restRotation * Quaternion.Euler(0, Random.Range(-shakeY, shakeY) * fade, Random.Range(-shakeR, shakeR) * fade);
    }
}
