/*
 * Makes the parent object float in a random bob. Each frame moves it along Y by a random step in
 * the current vertical direction, and reverses that step whenever it leaves the minY to maxY band.
 * Until the object first reaches minY, a fixed fast speed lifts it into the band. After that, X
 * and Z drift by the same step within ±maxXDelta and ±maxZDelta, and every 1 to 2.5 real-time
 * seconds the vertical direction flips or pauses.
 */
using UnityEngine;

public class AirborneEffectManager : MonoBehaviour
{
    public float maxY = 5.5f;
    public float minY = 4.5f;
    public float maxXDelta = 0.5f;
    public float maxZDelta = 0.5f;
    public float animSpeed = 0.1f;

    private Transform _cardTr;
    private float _directionY = 1f;
    private float _directionX = 1f;
    private float _directionZ = 1f;
    private float _nextDirectionChangeTime = -1;
    private bool _inited = false;

    void Start()
    {
        _cardTr = transform.parent;
    }

    void Update()
    {


        var position = _cardTr.localPosition;

        var animSpeedTemp = animSpeed * Random.Range(0.75f, 1.2f);
        if (!_inited)
        {
            animSpeedTemp = 6.5f;
        }

        var deltaY = Random.Range(0, animSpeedTemp) * Time.deltaTime * _directionY;

        if (position.y >= minY)
        {
            _inited = true;
        }

        if (_directionY == -1 && position.y < minY)
        {
            deltaY *= -1;
        }
        if (_directionY == 1 && position.y > maxY)
        {
            deltaY *= -1;
        }

        position.y += deltaY;
        if (_inited)
        {
            position.x += deltaY;
            position.z += deltaY;
            position.x = position.x > maxXDelta ? maxXDelta : position.x;
            position.x = position.x < maxXDelta * (-1f) ? maxXDelta * (-1f) : position.x;
            position.z = position.z > maxZDelta ? maxZDelta : position.z;
            position.z = position.z < maxZDelta * (-1f) ? maxZDelta * (-1f) : position.z;
        }

        _cardTr.localPosition = position;

        if (_inited && Time.realtimeSinceStartup > _nextDirectionChangeTime)
        {
            var prevDirection = _directionY;
            if (prevDirection == 0)
                _directionY = Random.Range(-1, 1);

            _directionY = _directionY * (-1);

            // Range(0, 100) gives 0 to 99, and values 61 to 99 pause a moving card, about 39% of
            // the time.
            if (prevDirection != 0 && Random.Range(0, 100) > 60)
            {
                _directionY = 0;
            }

            _directionX = Random.Range(-1, 1);
            _directionZ = Random.Range(-1, 1);
            _nextDirectionChangeTime = Time.realtimeSinceStartup + Random.Range(1f, 2.5f);
        }

    }

}
