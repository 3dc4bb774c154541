/*
 * Shakes the object when a "ShakeCamera" message arrives. The handler saves the current pose and
 * sets intensity to 0.02. Update jitters position within a sphere of that radius and offsets each
 * rotation component, lowering intensity every frame, then restores the saved pose once.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour {

    private float _shakeIntensity;
    private Vector3 _originalPos;
    private Quaternion _originalRot;
    private bool _shaking;
    private float _decay = 0.001f;

    void Start()
    {
        Pelvivio.Messaging.RegisterMessage("ShakeCamera", new Pelvivio.Messaging.MessageHandler(_ShakeCamera));
    }

    void OnDestroy()
    {
        Pelvivio.Messaging.DeRegisterMessage("ShakeCamera", new Pelvivio.Messaging.MessageHandler(_ShakeCamera));
    }

    // Update is called once per frame
    void Update ()
    {
        if (_shakeIntensity > 0)
        {
            transform.position = _originalPos + Random.insideUnitSphere * _shakeIntensity;
            // Each quaternion component is offset by up to ±0.2 × intensity from the saved
            // rotation.
            transform.rotation = new Quaternion(_originalRot.x + Random.Range(-_shakeIntensity, _shakeIntensity) * .2f,
                                                _originalRot.y + Random.Range(-_shakeIntensity, _shakeIntensity) * .2f,
                                                _originalRot.z + Random.Range(-_shakeIntensity, _shakeIntensity) * .2f,
                                                _originalRot.w + Random.Range(-_shakeIntensity, _shakeIntensity) * .2f);

            // Decay is per frame, not per second: 0.02 / 0.001 gives about 20 frames of shaking,
            // whatever the frame rate.
            _shakeIntensity -= _decay;
        }
        else if (_shaking)
        {
            transform.position = _originalPos;
            transform.rotation = _originalRot;
            _shaking = false;
        }
    }

    public void _ShakeCamera(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        // A message arriving mid-shake saves the already jittered pose as the rest pose.
        _originalPos = transform.position;
        _originalRot = transform.rotation;

        _shakeIntensity = .02f;
        _shaking = true;
    }
}
