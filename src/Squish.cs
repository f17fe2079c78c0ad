/*
 * Animates the object's scale in one of three styles. Update calls all three, and only the one
 * matching Style acts, so Off leaves the scale alone. Each style sets y from the reciprocal of x,
 * so the sprite grows one way as it shrinks the other. SquishMe sets x to SquishSize; Bounce then
 * springs it back and Static eases it back toward 1.
 */
using System.Diagnostics;
using UnityEngine;

public class Squish : MonoBehaviour
{
    public enum SquishType
    {
        Static,
        Constant,
        Bounce,
        Off
    }

    public SquishType Style = SquishType.Bounce;
    public float SquishSize = 2f;
    public float SquishSpeed = 0.3f;

    public bool ConstantSquishOn = false;
    [Header("Constant movement")]
    public Vector2 ConstantSquishAmmount = new Vector2(0.5f, 0.5f);

    [Header("Bouncy Squish")]
    public float VelocityGain = 0.9f;
    public float SnapThreshold = 0.1f;

    private Stopwatch _timer = new Stopwatch();
    private float _currentVelocity = 0;

    // Start is called before the first frame update
    void Start()
    {
        _timer.Start();
    }

    // Update is called once per frame
    void Update()
    {
        _doBounce();
        _doSquish();
        _constantSquish();

    }

    /// <summary>
    /// Returns the cosine of an angle given in degrees.
    /// </summary>
    public static float dcos(float degrees)
    {
        return Mathf.Cos(degrees * Mathf.Deg2Rad);
    }

    [ContextMenu("Squish Me")]
    public void SquishMe()
    {
        Vector3 curScale = transform.localScale;
        curScale.x = SquishSize;
        _currentVelocity = 0;
        transform.localScale = curScale;
        
    }

    [ContextMenu("Dip")]
    public void Dip()
    {
        _doDip();
    }

    private void _doSquish()
    {
        if (Style != SquishType.Static)
        {
            return;
        }
        Vector3 curScale = transform.localScale;
        // A zero width would make y divide by zero, so it is nudged to a tiny value. Each frame x
        // moves SquishSpeed of the way to 1: from 2 at 0.3 it becomes 1.7, with y about 0.588.
        if (curScale.x == 0)
        {
            curScale.x = 0.00001f;
        }
        curScale.x = Mathf.Lerp(curScale.x, 1f, SquishSpeed);
        curScale.y = 1f / curScale.x;
        if (Mathf.Abs(1 - curScale.y) < 0.002f)
        {
            curScale.y = 1f;
        }
        transform.localScale = curScale;
    }

    private void _dipDown()
    {
        Vector3 curPos = transform.localPosition;
        float halfHeight = transform.localScale.y * 0.5f;
        curPos.y -= halfHeight;
        transform.localPosition = curPos;
    }

    private void _dipUp()
    {
        Vector3 curPos = transform.localPosition;
        float halfHeight = transform.localScale.y * 0.5f;
        curPos.y += halfHeight;
        transform.localPosition = curPos;
    }

    /// <summary>
    /// Moves the local position down by half the sprite's unscaled bounds height. It also logs that
    /// height and localScale.y divided by it.
    /// </summary>
    private void _doDip()
    {
        float spriteHeight = gameObject.GetComponent<SpriteRenderer>().sprite.bounds.size.y;
        float height = transform.localScale.y / spriteHeight;
        UnityEngine.Debug.Log("spriteHeight = " + spriteHeight + " height = " + height);

        Vector3 curPos = transform.localPosition;
        float halfHeight = spriteHeight * 0.5f;
        curPos.y -= halfHeight;
        transform.localPosition = curPos;

    }

    private void _constantSquish()
    {
        if (Style != SquishType.Constant)
        {
            return;
        }

        Vector3 curScale = transform.localScale;        
        // Elapsed milliseconds times SquishSpeed is read as degrees, so at 0.3 one cycle takes
        // 1200 ms. With the defaults, x swings between 1.5 and 2.5 and y is 1/(x*0.5), which is 1
        // at x = 2.
        curScale.x = SquishSize + ConstantSquishAmmount.x * dcos(_timer.ElapsedMilliseconds * SquishSpeed);
        curScale.y = 1f / (curScale.x * ConstantSquishAmmount.y);  

        transform.localScale = curScale;
    }

    /// <summary>
    /// Acts as a spring toward x = 1: velocity is damped by VelocityGain, then pushed toward 1 by
    /// SquishSpeed. When x crosses 1 while the damped velocity is under SnapThreshold, x is set to
    /// 1 and velocity to 0. From x = 2, with speed 0.3 and gain 0.9, velocity becomes -0.3, then x
    /// = 1.7 and velocity -0.57, then x = 1.13.
    /// </summary>
    private void _doBounce()
    {
        if (Style != SquishType.Bounce)
        {
            return;
        }

        Vector3 curScale = transform.localScale;
        float curSign = Mathf.Sign(1f - curScale.x);
        curScale.x += _currentVelocity;        
        curScale.y = 1f / curScale.x;
        _currentVelocity *= VelocityGain;
        if (curSign != Mathf.Sign(1f - curScale.x) && Mathf.Abs(_currentVelocity) < SnapThreshold)
        {
            _currentVelocity = 0;
            curScale.x = 1.0f;
        }
        if (curScale.x > 1)
        {
            _currentVelocity -= SquishSpeed;
        }
        else if (curScale.x < 1)
        {
            _currentVelocity += SquishSpeed;
        }

        transform.localScale = curScale;
    }
    
}
