/*
 * Tracks the player car's health, reacts to what it hits, and ends the run when the car is wrecked
 * or stops moving. Start reads the difficulty and this car's health upgrade from PlayerPrefs,
 * fills the score manager's health slider, and after three seconds arms the stall check in Update.
 * OnCollisionEnter picks its reaction by the other collider's tag: cars are pushed and damaged,
 * trucks end the run at once, wheel objects are removed and road contact below a speed limit
 * finishes the run. PlayerDead is the shared ending path, and ChargeHealth restores the health
 * captured in Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FrontCrash : MonoBehaviour
{
    public int totalHealth = 100;
    public int collisionDamage = 10;

    [HideInInspector]
    public CameraShake shake;

    public float collisionVelocity = 2f;
    public float force = 100f;
    public bool doShake = true;

    public int[] healthUpgrade;

    public int damage = 30;
    public int particleCount = 2;

    public GameObject crashParticle;
    public AudioSource crashSound;

    public GameObject deadPrefab;
    public GameObject deadExplosion;

    public float deadVelocity = 10f;

    private ScoreManager manager;

    private int fullHealth;

    private Rigidbody rigid;

    private bool gameStarted;

    private int difficulty;
    private IEnumerator Start()
    {
        difficulty = PlayerPrefs.GetInt("Difficulty");
        // The key is built by appending the car id, so car 2 reads "HealthUpgrade2"; that stored
        // level indexes healthUpgrade and must stay below its length.
        totalHealth = healthUpgrade[PlayerPrefs.GetInt("HealthUpgrade" + PlayerPrefs.GetInt("CarID"))];

        if (SceneManager.GetActiveScene().name.Contains("Garage"))
        {
            // Disabling stops Update, so the stall check never fires in the garage; the rest of
            // Start still runs.
            enabled = false;
        }

        rigid = GetComponent<Rigidbody>();

        manager = FindObjectOfType<ScoreManager>();
        shake = FindObjectOfType<CameraShake>();

        if (manager)
        {
            manager.playerHealthSlider.maxValue = totalHealth;
            manager.playerHealthSlider.value = totalHealth;
        }

        // Captured after the upgrade is applied, so ChargeHealth refills to the upgraded maximum.
        fullHealth = totalHealth;

        // Grace period: until gameStarted is set, Update returns early, so a car standing still at
        // launch is not treated as stalled.
        yield return new WaitForSeconds(3);

        gameStarted = true;
    }

    private void OnCollisionEnter(Collision col)
    {
        if (!col.collider.CompareTag("Road"))
        {
            if (col.collider.CompareTag("Car"))
            {
                if (crashSound)
                {
                    crashSound.Play();
                }

                // Only impacts faster than collisionVelocity (default 2) push, shake and damage;
                // slower contacts just play the sound.
                if (col.relativeVelocity.magnitude > collisionVelocity)
                {
                    // Shoves the other car along its own direction of travel at three times force;
                    // this needs a Rigidbody on the hit collider.
                    col.collider.GetComponent<Rigidbody>().AddForce(col.collider.GetComponent<Rigidbody>().velocity.normalized * force * 3);

                    if (doShake)
                    {
                        shake.setShakeR(14);
                        shake.setShakeY(4);
                    }

                    if (crashParticle)
                    {
                        // particleCount caps the particles and extra indices are skipped, so 2
                        // with a single contact spawns one.
                        for (int i = 0; i < particleCount; i++)
                        {
                            if (i < col.contacts.Length)
                            {
                                Instantiate(crashParticle, col.contacts[i].point, Quaternion.LookRotation(col.contacts[i].normal));
                            }
                        }
                    }

                    if (col.collider.GetComponent<TrafficHealth>())
                    {
                        col.collider.GetComponent<TrafficHealth>().ChangeHealth(-damage);
                    }

                    // The player takes damage only above difficulty 1; with 100 health and the
                    // default 10 per hit, the tenth fast hit ends the run.
                    if (difficulty > 1)
                    {
                        totalHealth -= collisionDamage;
                    }

                    manager.playerHealthSlider.value = totalHealth;

                    if (totalHealth <= 0)
                    {
                        PlayerDead();
                    }
                }
            }

            // Trucks end the run on any contact, regardless of speed or remaining health.
            if (col.collider.CompareTag("Truck"))
            {
                PlayerDead();
            }
        }

        if (col.collider.CompareTag("Wheel"))
        {
            Destroy(col.gameObject);
        }

        if (col.collider.CompareTag("Road"))
        {
            if (crashSound)
            {
                crashSound.Play();
            }


            // Relative speed plus own speed is compared with deadVelocity (default 10): 4 + 5 = 9
            // ends the run, 6 + 5 = 11 does not.
            if (col.relativeVelocity.magnitude + GetComponent<Rigidbody>().velocity.magnitude < deadVelocity)
            {
                if (deadPrefab)
                {
                    // Unlike the wreck spawned in PlayerDead, this one gets an upward and forward
                    // push.
                    GameObject dead = Instantiate(deadPrefab, transform.position, transform.rotation);
                    dead.GetComponent<Rigidbody>().AddForce(dead.transform.up * 21);
                    dead.GetComponent<Rigidbody>().AddForce(dead.transform.forward * 143);
                }

                if (deadExplosion)
                {
                    Instantiate(deadExplosion, transform.position, transform.rotation);
                }

                if (doShake)
                {
                    shake.setShakeR(21);
                    shake.setShakeY(10);
                }

                FindObjectOfType<CameraFollow>().isFinished = true;
                FindObjectOfType<ScoreManager>().StartCoroutine("Finished");
                GameObject.Find("Canvas").GetComponent<AudioSource>().volume = 0;
                Destroy(gameObject);
            }
        }
    }

    void Update()
    {
        if (!gameStarted)
        {
            return;
        }

        // Once armed, any frame at or below 1 unit per second counts as a stall and ends the run.
        if (rigid.velocity.magnitude <= 1)
        {
            PlayerDead();
        }
    }

    /// <summary>
    /// Mutes the canvas music, marks the pause menu and camera as finished, spawns the wreck and
    /// explosion, shakes the camera, then starts the score manager's Finished coroutine before
    /// removing the car.
    /// </summary>
    private void PlayerDead()
    {
        GameObject.Find("Canvas").GetComponent<AudioSource>().volume = 0;
        FindObjectOfType<PauseMenu>().isFinished = true;

        if (crashSound)
        {
            crashSound.Play();
        }

        if (deadPrefab)
        {
            Instantiate(deadPrefab, transform.position, transform.rotation);
        }

        if (deadExplosion)
        {
            Instantiate(deadExplosion, transform.position, transform.rotation);
        }

        if (doShake)
        {
            shake.setShakeR(21);
            shake.setShakeY(10);
        }

        FindObjectOfType<CameraFollow>().isFinished = true;
        manager.StartCoroutine("Finished");
        Destroy(gameObject);
    }

    /// <summary>
    /// Resets health to fullHealth and syncs the slider so the bar shows the refill.
    /// </summary>
    public void ChargeHealth()
    {
        totalHealth = fullHealth;
        manager.playerHealthSlider.value = totalHealth;
    }
}
