using System.Collections;
using UnityEngine;

public class AnimatorDelay : MonoBehaviour
{
    /// <summary>
    /// Tokens further right or higher start later: at x=100 and y=50 the delay is 0.2 + 0.1 + 0.5 =
    /// 0.8 s.
    /// </summary>
    public float minDelay = 0.2f;
    public float xFactor = 0.001f;
    public float yFactor = 0.01f;

    private void Awake()
    {
        // Delay the start of the animtion on the token based on
        // his screen position

        // Disable to animation to prevent early start
        gameObject.GetComponent<Animator>().enabled = false;

        // Move the token above the visible range
        gameObject.transform.localPosition += new Vector3(0f, 0f, -2000f);
    }

    /// <summary>
    /// Runs after Awake has moved the token, so the delay uses the shifted world position.
    /// </summary>
    void Start()
    {
        var pos = gameObject.transform.position;

        // Calculate the delay
        float delay = minDelay + pos.x * xFactor + pos.y * yFactor;

        Debug.Log("Starting " + gameObject.name + " after " + delay + " x=" + pos.x + " y=" + pos.y);

        StartCoroutine(DelayStart(delay));
    }

    IEnumerator DelayStart(float time)
    {
        yield return new WaitForSeconds(time);

        // Activate the animor (will start the animation)
        gameObject.GetComponent<Animator>().enabled = true;
    }
}
