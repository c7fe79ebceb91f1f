/*
 * Drives the game's scripts in the level that Program.BuildLevel makes and checks control mode,
 * driving, boost, camera, crash damage, wrecks and the game-over delay. Each test begins with
 * Level, which writes the prefs, rebuilds the scene and runs one frame. Rebuilding through
 * LoadScene empties the object list, so no test sees another's objects. Run turns game seconds
 * into frames of 1/30 s of game time each, and Program.Hit stands in for each collision.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One class, so that no two tests share the stand-in's static scene at once.
public class GameTests
{
    /// <summary>
    /// A closing speed of 20 is enough for traffic hits to cost health; the test below also uses 1,
    /// which costs nothing.
    /// </summary>
    private static readonly Vector3 Fast = new Vector3(0, 0, 20);

    // One frame is game time 1/30 s at the game's time scale of 2.
    private static void Run(float gameSeconds)
    {
        // Run(1) runs 30 frames, Run(0.1f) about 3.
        for (int i = 0; i < gameSeconds * 30; i++)
        {
            Engine.Frame(1 / 60f);
        }
    }

    /// <summary>
    /// By default the level is built at difficulty 2 in Simple mode, for car 1 with speed upgrade 2
    /// and health upgrade 1.
    /// </summary>
    private static GameObject Level(int difficulty = 2, int realistic = 0, string scene = "Level")
    {
        PlayerPrefs.SetInt("RealisticControl", realistic);
        PlayerPrefs.SetInt("Difficulty", difficulty);
        PlayerPrefs.SetInt("CarID", 1);
        PlayerPrefs.SetInt("SpeedUpgrade1", 2);
        PlayerPrefs.SetInt("HealthUpgrade1", 1);
        GameObject car = Program.BuildLevel(scene);
        // This one frame runs every Awake and Start before the test looks at the scripts.
        Engine.Frame(1 / 60f);
        return car;
    }

    private static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    [Fact]
    public void ControlModeComesFromPlayerPrefs()
    {
        // A RealisticControl pref of 3 gives Realistic, and 2 gives Simple.
        Assert.Equal(RacerMode.Realistic, Level(realistic: 3).GetComponent<RacerController>().racerMode);
        RacerController racer = Level(realistic: 2).GetComponent<RacerController>();
        Assert.Equal(RacerMode.Simple, racer.racerMode);
        // With speed upgrade 2 the simple-mode speed is speedUpgrades[2], 500.
        Assert.Equal(racer.speedUpgrades[2], racer.moveSpeed);
        Assert.Equal(2, Time.timeScale);
    }

    [Fact]
    public void GarageTurnsDrivingOff()
    {
        // In the MainGarage scene the car is on show only: driving, crashes and engine sound are
        // off.
        GameObject car = Level(scene: "MainGarage");
        Assert.False(car.GetComponent<RacerController>().enabled);
        Assert.False(car.GetComponent<FrontCrash>().enabled);
        Assert.False(car.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void RealisticDrivingSteersDrivesAndBoosts()
    {
        RacerController racer = Level(realistic: 3).GetComponent<RacerController>();
        racer.steerInput = 2;
        racer.motorInput = 2;
        Run(0.1f);
        // Inputs of 2 still give exactly maxSteer 30 and maxPower 200.
        Assert.Equal(30, racer.wheel_Colliders[0].steerAngle);
        Assert.Equal(200, racer.wheel_Colliders[3].motorTorque);
        racer.wheel_Colliders[0].GetWorldPose(out _, out Quaternion rotation);
        Assert.Equal(rotation, racer.wheel_Transforms[0].rotation);

        racer.Boost = true;
        Run(0.1f);
        Assert.True(racer.boostParticle1.emission.enabled && racer.boostParticle2.emission.enabled);
        // While boosting, maxPower is 2000, ten times the base of 200.
        Assert.Equal(2000, racer.maxPower);
        // A held boost pushes with ten times base power: 2000 for 1/30 s on a mass of 100.
        Rigidbody body = racer.GetComponent<Rigidbody>();
        float speed = body.velocity.z;
        Engine.Frame(1 / 60f);
        Assert.Equal(speed + 2 / 3f, body.velocity.z, 3);
        racer.Boost = false;
        Run(0.1f);
        Assert.False(racer.boostParticle1.emission.enabled);
        Assert.Equal(200, racer.maxPower);
    }

    [Fact]
    public void SimpleDrivingSpeedsUpSlidesAndBoosts()
    {
        GameObject car = Level();
        RacerController racer = car.GetComponent<RacerController>();
        racer.steerInput = 1;
        Run(0.5f);
        Assert.True(car.GetComponent<Rigidbody>().velocity.z > 0);
        Assert.True(car.transform.position.x > 0);
        // The car has moved sideways but its rotation is still identity, so Simple mode slides
        // rather than turns.
        Assert.Equal(1, car.transform.rotation.w);

        racer.Boost = true;
        Run(0.1f);
        Assert.True(racer.boostParticle1.emission.enabled && racer.boostParticle2.emission.enabled);
    }

    [Fact]
    public void BoostWidensTheFieldOfViewAndLettingGoNarrowsIt()
    {
        RacerController racer = Level().GetComponent<RacerController>();
        racer.Boost = true;
        Run(1);
        float boosted = Camera.main.fieldOfView;
        // After one second of boost the field of view has risen from 60 but stays under 67, so it
        // widens gradually.
        Assert.InRange(boosted, 60.1f, 67);
        racer.Boost = false;
        Run(1);
        Assert.InRange(Camera.main.fieldOfView, 60, boosted - 0.1f);
    }

    [Fact]
    public void TrafficHitsCostHealthOnlyWhenFast()
    {
        GameObject car = Level(difficulty: 2);
        Program.Hit(car, "TrafficCar", Fast);
        // At difficulty 2 one fast hit takes 30 from the traffic car (100 to 70) and 10 from the
        // player (150 to 140).
        Assert.Equal(70, Find<TrafficHealth>("TrafficCar").health);
        Assert.NotNull(GameObject.Find("CrashParticle(Clone)"));
        Assert.Equal(140, Find<Slider>("HealthBar").value);

        car = Level(difficulty: 1);
        Program.Hit(car, "TrafficCar", Fast);
        // At difficulty 1 the same hit leaves the player's health at 150.
        Assert.Equal(150, car.GetComponent<FrontCrash>().totalHealth);
        Program.Hit(car, "TrafficCar", new Vector3(0, 0, 1));
        // At a closing speed of 1 nothing changes: the traffic car keeps 70.
        Assert.Equal(70, Find<TrafficHealth>("TrafficCar").health);
        Find<TrafficHealth>("TrafficCar").health = 30;
        Program.Hit(car, "TrafficCar", Fast);
        // A fast hit takes the 30 that remain, health reaches 0 and the traffic car is removed.
        Assert.Null(GameObject.Find("TrafficCar"));

        car = Level(difficulty: 2);
        car.GetComponent<FrontCrash>().totalHealth = 10;
        Program.Hit(car, "TrafficCar", Fast);
        // With 10 health the player's car does not survive the 10 it loses.
        Assert.False(car);
    }

    [Fact]
    public void TruckHitWrecksTheCarAndEndsTheRun()
    {
        GameObject car = Level();
        Program.Hit(car, "Truck", Fast);
        Assert.False(car);
        // The wreck leaves clones of the dead car and the explosion in the scene.
        Assert.NotNull(GameObject.Find("DeadCar(Clone)"));
        Assert.NotNull(GameObject.Find("Explosion(Clone)"));
        Assert.True(Find<CameraFollow>("Main Camera").isFinished);
        Assert.True(Find<PauseMenu>("PauseMenu").isFinished);
        // The music on the Canvas is muted.
        Assert.Equal(0, Find<AudioSource>("Canvas").volume);

        GameObject panel = Find<ScoreManager>("ScoreManager").gameOverPanel;
        // The game-over panel waits 2 s: still hidden at 1.9 s, shown by 2.1 s.
        Run(1.9f);
        Assert.False(panel.activeSelf);
        Run(0.2f);
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void LooseWheelThatIsHitIsRemoved()
    {
        GameObject car = Level();
        Program.Hit(car, "LooseWheel", Fast);
        Assert.Null(GameObject.Find("LooseWheel"));
        Assert.True(car);
    }

    [Fact]
    public void OnlyASlowRoadLandingWrecksTheCar()
    {
        GameObject car = Level();
        new GameObject("Road") { tag = "Road" }.AddComponent<Collider>();
        // Landing on the road at 20 is survived, but at 2 it wrecks the car.
        Program.Hit(car, "Road", new Vector3(0, -20, 0));
        Assert.True(car);
        Program.Hit(car, "Road", new Vector3(0, -2, 0));
        Assert.False(car);
        Assert.NotNull(GameObject.Find("DeadCar(Clone)"));
    }

    [Fact]
    public void CarAtRestIsWreckedOnlyAfterTheGracePeriod()
    {
        GameObject car = Level();
        car.GetComponent<RacerController>().enabled = false;
        // A car left at rest survives 2.9 s and is wrecked by 3.1 s.
        Run(2.9f);
        Assert.True(car);
        Run(0.2f);
        Assert.False(car);
    }

    [Fact]
    public void HealthStartsFromTheUpgradeAndRecharges()
    {
        GameObject car = Level();
        Slider slider = Find<Slider>("HealthBar");
        Assert.Equal(150, slider.maxValue);
        Assert.Equal(150, slider.value);
        Program.Hit(car, "TrafficCar", Fast);
        // ChargeHealth tops the slider back up to 150 after the hit.
        car.GetComponent<FrontCrash>().ChargeHealth();
        Assert.Equal(150, slider.value);
    }

    [Fact]
    public void CameraShakesBackToRestAndFollowsUntilFinished()
    {
        GameObject car = Level();
        car.GetComponent<RacerController>().enabled = false;
        CameraShake shake = Find<CameraShake>("Main Camera");
        shake.setShakeR(14);
        shake.setShakeY(4);
        Run(0.1f);
        // A shake lasts shakeTime, 1 s, so after 1.1 s the rotation is identity again.
        Assert.True(shake.transform.rotation.w < 1);
        Run(1);
        Assert.Equal(1, shake.transform.rotation.w, 5);

        CameraFollow follow = Find<CameraFollow>("Main Camera");
        car.GetComponent<Rigidbody>().velocity = default;
        car.transform.position = new Vector3(5, 0, 5);
        Run(0.1f);
        Assert.Equal(car.transform.position + follow.offset, follow.transform.position);
        follow.isFinished = true;
        car.transform.position = new Vector3(9, 0, 9);
        Run(0.1f);
        // The camera stays at (5, 0, 5) plus the offset (0, 3, -7) even though the car has moved
        // on to (9, 0, 9).
        Assert.Equal(new Vector3(5, 3, -2), follow.transform.position);
    }
}
