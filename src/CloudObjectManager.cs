/*
 * Randomizes one cloud's particle settings and moves the cloud along a direction supplied by its
 * manager, scaled by a set speed and the frame time.
 */
using UnityEngine;

public class CloudObjectManager : MonoBehaviour
{
    public ParticleSystem particleSystem;
    private float _speed;

    public void Init()
    {
        particleSystem.startSize = Random.Range(90, 200)/60f;
        particleSystem.maxParticles = Random.Range(30, 60);
        particleSystem.startSpeed = Random.Range(0.3f, 0.8f)/60f;
        particleSystem.emissionRate = Random.Range(3, 7);
    }

    public void SetSpeed(float speed)
    {
        _speed = speed;
    }

    public void Move(Vector2 direction)
    {
        transform.localPosition += new Vector3(direction.x*_speed*Time.deltaTime,direction.y*_speed*Time.deltaTime,0);
    }
}
