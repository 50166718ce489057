/*
 * Spins a rigidbody about its local X axis from the up and down arrow keys, and passes its spin
 * speed to a material as a motion amount.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float      acceleration;
    public Renderer   motionVectorRenderer;

    private Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // The spin cap of 100 rad/s matches the divisor below, so the normalized speed spans -1 to
        // 1 before clamping.
        m_Rigidbody.maxAngularVelocity = 100;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1 * acceleration, 0, 0), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1 * acceleration, 0, 0), ForceMode.Acceleration);
        }

        var velocity = -m_Rigidbody.angularVelocity.x;
        var normalizedVelocity  = velocity / 100f;

        if (motionVectorRenderer)
        {
            // The sign flip above makes Up-arrow spin positive. The clamp keeps the shader value
            // within ±0.25, which is reached at 25 rad/s; a spin of 40 rad/s still sends 0.25.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(normalizedVelocity, -0.25f, 0.25f));
        }
    }

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

}
