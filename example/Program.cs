// The start. It does the engine's part only: it builds the level's objects in code, as a loaded
// scene would, runs frames while pressing the game's buttons, and delivers collisions as the
// physics engine would.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // Loads the scene and fills it with the level's objects; returns the player's car.
    public static GameObject BuildLevel(string scene)
    {
        // LoadScene empties the object list, so it must come before any object is made; anything
        // made earlier would be lost.
        SceneManager.LoadScene(scene);

        // The Canvas carries the playing music, which a fatal crash mutes by setting its volume to
        // 0.
        new GameObject("Canvas").AddComponent<AudioSource>().Play();
        new GameObject("PauseMenu").AddComponent<PauseMenu>();

        ScoreManager score = new GameObject("ScoreManager").AddComponent<ScoreManager>();
        score.playerHealthSlider = new GameObject("HealthBar").AddComponent<Slider>();
        score.gameOverPanel = new GameObject("GameOverPanel");
        // The panel starts hidden; ScoreManager.Finished shows it once its 2 s wait is over.
        score.gameOverPanel.SetActive(false);

        GameObject car = new GameObject("Player");
        // A mass of 100 sets how much each push changes speed, since AddForce adds force divided
        // by mass to the velocity.
        car.AddComponent<Rigidbody>().mass = 100;
        car.AddComponent<AudioSource>().Play();

        // The MainCamera tag is what lets Camera.main find this camera.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();
        CameraFollow follow = camera.AddComponent<CameraFollow>();
        follow.target = car.transform;
        // The camera sits 3 above and 7 behind the car: a car at (5, 0, 5) puts it at (5, 3, -2).
        follow.offset = new Vector3(0, 3, -7);

        RacerController racer = car.AddComponent<RacerController>();
        // Four wheels; the tests read steering from index 0 and drive torque from index 3.
        racer.wheel_Colliders = new WheelCollider[4];
        racer.wheel_Transforms = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            racer.wheel_Colliders[i] = new GameObject("WheelCollider" + i).AddComponent<WheelCollider>();
            racer.wheel_Transforms[i] = new GameObject("WheelMesh" + i).transform;
        }
        racer.COM = new GameObject("COM").transform;
        racer.carBody = new GameObject("Body").transform;
        racer.boostParticle1 = new GameObject("Boost1").AddComponent<ParticleSystem>();
        racer.boostParticle2 = new GameObject("Boost2").AddComponent<ParticleSystem>();
        // With the SpeedUpgrade1 pref at 2, as the tests set it, the simple-mode speed is
        // speedUpgrades[2], 500.
        racer.speedUpgrades = new float[] { 300, 400, 500 };
        racer.maxPower = 200;
        racer.maxSteer = 30;

        FrontCrash crash = car.AddComponent<FrontCrash>();
        // With the HealthUpgrade1 pref at 1 the car starts with 150 health, which is also the
        // slider's maximum.
        crash.healthUpgrade = new int[] { 100, 150, 200 };
        crash.crashParticle = new GameObject("CrashParticle");
        crash.deadPrefab = new GameObject("DeadCar");
        crash.deadPrefab.AddComponent<Rigidbody>();
        crash.deadExplosion = new GameObject("Explosion");
        crash.crashSound = new GameObject("CrashSound").AddComponent<AudioSource>();

        // The Car tag marks the traffic car that hits can damage; it starts 40 ahead and moves
        // away at 5.
        GameObject traffic = new GameObject("TrafficCar") { tag = "Car" };
        traffic.transform.position = new Vector3(0, 0, 40);
        traffic.AddComponent<Rigidbody>().velocity = new Vector3(0, 0, 5);
        traffic.AddComponent<Collider>();
        traffic.AddComponent<TrafficHealth>();
        // The Wheel and Truck tags lead to other outcomes: a wheel that is hit is removed, and a
        // truck wrecks the player's car.
        new GameObject("LooseWheel") { tag = "Wheel" }.AddComponent<Collider>();
        new GameObject("Truck") { tag = "Truck" }.AddComponent<Collider>();
        return car;
    }

    // Delivers the car's collision with the named object, meeting it head on at two points.
    public static string Hit(GameObject car, string name, Vector3 relativeVelocity)
    {
        // Both contacts lie 2 ahead of the car, one unit to each side, with normals pointing back
        // at it; a car at the origin facing +z gets points (-1, 0, 2) and (1, 0, 2) and normal (0,
        // 0, -1).
        Vector3 front = car.transform.position + car.transform.forward * 2;
        ContactPoint[] contacts = new[] { -1f, 1f }.Select(side => new ContactPoint { point = front + car.transform.right * side, normal = car.transform.forward * -1 }).ToArray();
        // SendMessage calls OnCollisionEnter(Collision) on each of the car's components that has
        // it; Find gives null for a name with no active object, and the GetComponent call then
        // throws.
        car.SendMessage("OnCollisionEnter", new Collision { collider = GameObject.Find(name).GetComponent<Collider>(), relativeVelocity = relativeVelocity, contacts = contacts });
        return "hit " + name;
    }

    private static void Main(string[] args)
    {
        // Each argument is key=value with an integer value, such as Difficulty=1; it is stored
        // before the level is built so that the scripts see it when they start.
        foreach (string[] pair in args.Select(arg => arg.Split('=')))
        {
            PlayerPrefs.SetInt(pair[0], int.Parse(pair[1]));
        }

        GameObject car = BuildLevel("Level1");
        Rigidbody body = car.GetComponent<Rigidbody>();
        RacerController racer = car.GetComponent<RacerController>();
        TrafficHealth traffic = GameObject.Find("TrafficCar").GetComponent<TrafficHealth>();
        Rigidbody trafficBody = traffic.GetComponent<Rigidbody>();
        ScoreManager score = GameObject.Find("ScoreManager").GetComponent<ScoreManager>();
        Camera camera = Camera.main;

        // Frames of 1/60 s at the game's time scale of 2: frame 30 ends one second of game time.
        racer.motorInput = 1;
        // The 240 frames make up 8 seconds of game time.
        for (int frame = 1; frame <= 240; frame++)
        {
            // Steering is held from 1.0 to 1.5 s of game time, and boost from 2.0 to 3.5 s.
            racer.steerInput = frame > 30 && frame <= 45 ? 1 : 0;
            racer.Boost = frame > 60 && frame <= 105;
            Engine.Frame(1 / 60f);

            // The traffic car is hit with the difference of the two velocities; the wheel and the
            // truck have no Rigidbody, so the car's own velocity is used. The hits fall at 4.5, 5
            // and 5.5 s.
            string happened = frame == 135 ? Hit(car, "TrafficCar", body.velocity - trafficBody.velocity)
                : frame == 150 ? Hit(car, "LooseWheel", body.velocity)
                : frame == 165 ? Hit(car, "Truck", body.velocity)
                : null;
            // A line is printed every 15 frames, or half a second of game time, and on each hit
            // frame.
            if (happened != null || frame % 15 == 0)
            {
                Console.WriteLine($"{frame / 30f,5:F2}s speed {body.velocity.magnitude,6:F1} fov {camera.fieldOfView:F2} health {score.playerHealthSlider.value} traffic {traffic.health} {(racer.Boost ? "boost " : "")}{happened}");
            }
        }
        // The run goes on 2.5 s after the truck hit at 5.5 s, longer than the panel's 2 s wait.
        Console.WriteLine($"{racer.racerMode} control; game-over panel shows: {score.gameOverPanel.activeSelf}");
    }
}
