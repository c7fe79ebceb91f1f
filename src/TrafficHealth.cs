using UnityEngine;

public class TrafficHealth : MonoBehaviour
{
    public int health = 100;

    public void ChangeHealth(int amount)
    {
        health += amount;

        // A wrecked traffic car leaves the road.
        if (health <= 0)
        {
            Destroy(gameObject);
        }
    }
}
