/*
 * Drives the player's car in one of two modes, chosen from PlayerPrefs in Awake. Realistic mode
 * steers and powers four wheel colliders and keeps the wheel meshes aligned to them. Simple mode
 * pushes the rigidbody forward every frame, slides it sideways for steering, and resets its
 * rotation so it never turns, while only the visual body leans. Both modes read the public
 * steerInput, motorInput and Boost fields each Update, and boosting widens the camera's field of
 * view.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RacerController : MonoBehaviour
{
    public RacerMode racerMode;

    private Rigidbody rigid;
    public float maxPower;
    public float maxSteer;
    public Transform COM;
    public WheelCollider[] wheel_Colliders;
    public Transform[] wheel_Transforms;

    [HideInInspector]
    public float steerInput;
    [HideInInspector]
    public float motorInput;
    [HideInInspector]
    public bool Boost;

    public ParticleSystem boostParticle1;
    public ParticleSystem boostParticle2;

    private ParticleSystem.EmissionModule bp1;
    private ParticleSystem.EmissionModule bp2;

    private float basePower;

    public float[] speedUpgrades;

    public float steerSpeed = 30;
    public float moveSpeed;
    public Transform carBody;
    public float recoilValue = 1;
    public float recoilSpeed = 3;

    private float baseSpeed;

    public bool isMobile = true;
    private Quaternion startRotation;

    private Camera mainCamera;

    private void Awake()
    {
        // Set before the garage check, so the game clock runs at double speed in every scene that
        // has this component.
        Time.timeScale = 2;

        if (PlayerPrefs.GetInt("RealisticControl") == 3)
        {
            racerMode = RacerMode.Realistic;
        }
        else
        {
            racerMode = RacerMode.Simple;
        }

        if (racerMode == RacerMode.Simple)
        {
            // Same key pattern as the health upgrade; the stored level for this car indexes
            // speedUpgrades.
            moveSpeed = speedUpgrades[PlayerPrefs.GetInt("SpeedUpgrade" + PlayerPrefs.GetInt("CarID"))];
        }

        if (SceneManager.GetActiveScene().name.Contains("Garage"))
        {
            if (GetComponent<AudioSource>())
            {
                GetComponent<AudioSource>().Stop();
            }

            // Disabling in Awake means Start and Update never run in the garage.
            enabled = false;
        }
    }

    private void Start()
    {
        // The emission modules are cached so later toggles of enabled switch both boost effects on
        // and off.
        bp1 = boostParticle1.emission;
        bp2 = boostParticle2.emission;

        bp1.enabled = false;
        bp2.enabled = false;

        mainCamera = Camera.main;

        rigid = GetComponent<Rigidbody>();
        // localPosition is used as a rigidbody-space offset, so it matches the intended point only
        // when COM sits directly under the car root.
        rigid.centerOfMass = COM.localPosition;

        if (racerMode == RacerMode.Realistic)
        {
            // Boosting derives maxPower from this snapshot, so repeated boost frames don't
            // compound.
            basePower = maxPower;
        }
        else
        {
            baseSpeed = moveSpeed;
            startRotation = rigid.transform.rotation;
        }
    }

    private void Update()
    {
        CameraFOV();

        if (racerMode == RacerMode.Realistic)
        {
            if (Boost)
            {
                bp1.enabled = true;
                bp2.enabled = true;

                // The push comes from base power, as maxPower still holds the previous frame's
                // value; only the wheels' torque takes the boosted maxPower.
                rigid.AddForce(transform.forward * basePower * 10 * Time.deltaTime);
                // Boost gives ten times the wheel torque: a base of 500 becomes 5000 while held,
                // then drops back to 500.
                maxPower = basePower * 10;
            }
            else
            {
                bp1.enabled = false;
                bp2.enabled = false;

                rigid.AddForce(transform.forward * basePower * Time.deltaTime);
                maxPower = basePower;
            }

            // Colliders 0 and 1 steer and 2 and 3 are driven, so the array needs at least four
            // entries; the clamps keep inputs beyond ±1 within maxSteer and maxPower.
            wheel_Colliders[0].steerAngle = steerInput * maxSteer;
            wheel_Colliders[1].steerAngle = steerInput * maxSteer;
            wheel_Colliders[0].steerAngle = Mathf.Clamp(wheel_Colliders[0].steerAngle, -maxSteer, maxSteer);
            wheel_Colliders[1].steerAngle = Mathf.Clamp(wheel_Colliders[1].steerAngle, -maxSteer, maxSteer);

            wheel_Colliders[2].motorTorque = motorInput * maxPower;
            wheel_Colliders[3].motorTorque = motorInput * maxPower;
            wheel_Colliders[2].motorTorque = Mathf.Clamp(wheel_Colliders[2].motorTorque, -maxPower, maxPower);
            wheel_Colliders[3].motorTorque = Mathf.Clamp(wheel_Colliders[3].motorTorque, -maxPower, maxPower);

            WheelAlign();
        }
        else
        {
            if (Boost)
            {
                // In this mode, forward push never depends on motorInput: boosting uses twice
                // baseSpeed, otherwise the upgraded moveSpeed.
                rigid.AddForce(rigid.transform.forward * baseSpeed * 2 * Time.deltaTime);

                bp1.enabled = true;
                bp2.enabled = true;
            }
            else
            {
                rigid.AddForce(rigid.transform.forward * moveSpeed * Time.deltaTime);

                bp1.enabled = false;
                bp2.enabled = false;
            }

            if (steerInput > 0)
            {
                // Lateral moves use Translate instead of forces, and the rotation reset below
                // keeps the car from turning.
                rigid.transform.Translate(Vector3.right * Time.deltaTime * 5.3f);
                // A raw quaternion with w fixed at 1 is used to lean the body; the lerp below
                // then pulls it back towards the root's rotation at recoilSpeed.
                carBody.rotation = new Quaternion(carBody.rotation.x, carBody.rotation.y, Mathf.Lerp(carBody.rotation.z, -recoilValue, Time.deltaTime), 1);
            }

            if (steerInput < 0)
            {
                rigid.transform.Translate(Vector3.right * Time.deltaTime * -5.3f);
                carBody.rotation = new Quaternion(carBody.rotation.x, carBody.rotation.y, Mathf.Lerp(carBody.rotation.z, recoilValue, Time.deltaTime), 1);
            }

            // The root's rotation is reset every frame, so collisions and forces can't turn the
            // car.
            rigid.transform.rotation = startRotation;
            // Eases the leaning body back towards the root's rotation, letting the lean fade once
            // steering stops.
            carBody.transform.rotation = Quaternion.Lerp(carBody.transform.rotation, transform.rotation, Time.deltaTime * recoilSpeed);
        }
    }

    private void CameraFOV()
    {
        if (Boost)
        {
            // The lerp towards 67 is scaled by 0.1, so boosting widens the view ten times more
            // slowly than releasing returns it to 60.
            mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, 67, Time.deltaTime * 0.1f);
        }
        else
        {
            mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, 60, Time.deltaTime);
        }
    }

    private void WheelAlign()
    {
        // wheel_Transforms must be at least as long as wheel_Colliders, since each mesh copies the
        // pose of the collider with the same index.
        for (int i = 0; i < wheel_Colliders.Length; i++)
        {
            Vector3 position;
            Quaternion rotation;
            wheel_Colliders[i].GetWorldPose(out position, out rotation);
            wheel_Transforms[i].transform.position = position;
            wheel_Transforms[i].transform.rotation = rotation;
        }
    }
}
