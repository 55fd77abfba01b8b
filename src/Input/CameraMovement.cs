/*
 * Moves and orbits a camera rig from key events that reach it through an InputContext instead of
 * by polling. Awake builds the context with six keys, and OnEnable and OnDisable add it to and
 * remove it from the shared runtime set; while it is in the set, HandleInput gets each frame's
 * batch of events. W and S move along the rig's yaw, A and D along the camera's right axis, and Q
 * and E orbit around the ground point ahead of the camera, each speeding up the longer a key is
 * held.
 */
using UnityEngine;


namespace Selmelix.Input {
    using Input = UnityEngine.Input;

    public class CameraMovement : MonoBehaviour, IHasInputContext
    {
        [SerializeField] private ActiveContextsRuntimeSet inputSet;

        [HideInInspector] [SerializeField] private Camera 		_camera;
	    [HideInInspector] [SerializeField] private Transform 	_transform;

        [SerializeField] private float _movementSpeed = 1f;
        [SerializeField] private float _rotationSpeed = 100f;

		/// <summary>
		/// Hold-time ramps in 0..1: one is shared by the four movement keys and one by the two
		/// rotation keys, and a Down or Up on any key of a group resets that group's ramp.
		/// </summary>
		private float _tRotation = 0f;
		private float _tMovement = 0f;

	    public InputContext inputContext { get; private set; }

	    /// <summary>
	    /// Awake runs before OnEnable, so the context exists by the time OnEnable activates it.
	    /// </summary>
	    private void Awake()
	    {
		    if (!_camera) _camera = Camera.main;
		    if (!_transform) _transform = transform;

		    inputContext = new InputContext(this, inputSet);
		    inputContext.RegisterKey(KeyCode.W);
		    inputContext.RegisterKey(KeyCode.A);
		    inputContext.RegisterKey(KeyCode.S);
		    inputContext.RegisterKey(KeyCode.D);
		    inputContext.RegisterKey(KeyCode.Q);
		    inputContext.RegisterKey(KeyCode.E);
	    }

        private void OnEnable()
        {
            inputContext.Activate();
        }

        private void OnDisable()
        {
            inputContext.Deactivate();
        }

        public void HandleInput(KeyEvent[] keys) 
		{
            var movement = Vector3.zero;
            // Forward is built from the yaw alone, so W and S stay level even when the camera is
            // pitched; at a yaw of 90 degrees, sin and cos give (1, 0, 0).
            var rotation = this.transform.rotation.eulerAngles.y;
            rotation *= Mathf.Deg2Rad;

            foreach (var key in keys)
			{
                switch (key.keyCode)
				{
                    case KeyCode.W:
						if (key.state == KeyEvent.State.Down || key.state == KeyEvent.State.Up)
							_tMovement = 0f;

						if (key.state == KeyEvent.State.Pressed)
							_tMovement = Mathf.Clamp(_tMovement + Time.unscaledDeltaTime, 0f, 1f);

                        movement += new Vector3(Mathf.Sin(rotation), 0.0f, Mathf.Cos(rotation));
                        break;

                    case KeyCode.A:
						if (key.state == KeyEvent.State.Down || key.state == KeyEvent.State.Up)
							_tMovement = 0f;

						if (key.state == KeyEvent.State.Pressed)
							_tMovement = Mathf.Clamp(_tMovement + Time.unscaledDeltaTime, 0f, 1f);

						movement += _camera.transform.right * -1;
                        break;

                    case KeyCode.S:
						if (key.state == KeyEvent.State.Down || key.state == KeyEvent.State.Up)
							_tMovement = 0f;

						if (key.state == KeyEvent.State.Pressed)
							_tMovement = Mathf.Clamp(_tMovement + Time.unscaledDeltaTime, 0f, 1f);

						movement += new Vector3(Mathf.Sin(rotation), 0.0f, Mathf.Cos(rotation)) * -1;
                        break;

                    case KeyCode.D:
						if (key.state == KeyEvent.State.Down || key.state == KeyEvent.State.Up)
							_tMovement = 0f;

						if (key.state == KeyEvent.State.Pressed)
							_tMovement = Mathf.Clamp(_tMovement + Time.unscaledDeltaTime, 0f, 1f);

						movement += _camera.transform.right;
                        break;

                    case KeyCode.Q:
						if (key.state == KeyEvent.State.Down || key.state == KeyEvent.State.Up)
							_tRotation = 0f;

						if (key.state == KeyEvent.State.Pressed)
							_tRotation = Mathf.Clamp(_tRotation + Time.unscaledDeltaTime, 0f, 1f);

						RotateCamera(-1f);
                        break;

                    case KeyCode.E:
						if (key.state == KeyEvent.State.Down || key.state == KeyEvent.State.Up)
							_tRotation = 0f;

						if (key.state == KeyEvent.State.Pressed)
							_tRotation = Mathf.Clamp(_tRotation + Time.unscaledDeltaTime, 0f, 1f);

						RotateCamera(1f);
                        break;
                }
			}


            // Normalizing keeps W plus D from going faster than W alone; with no keys held the
            // vector stays zero.
            movement.Normalize();
	        // Speed eases from a tenth of _movementSpeed to the full value over one second of
	        // holding: with speed 1 the rig moves 0.1 units per second at first and 1 after a
	        // second. Unscaled time keeps the camera moving while the time scale is zero.
	        _transform.position += movement * (Mathf.SmoothStep(_movementSpeed * .1f, _movementSpeed, _tMovement)) * Time.unscaledDeltaTime;
		}

        private void RotateCamera(float direction)
        {
            float targetHeight = 0.0f;
            float difference = targetHeight - transform.position.y;
            // The pivot is where a ray from the rig along the camera's forward reaches height 0:
            // at height 10 with forward.y of -0.5, yFactor is 20 and the point lands at 10 + (-0.5
            // * 20) = 0.
            float yFactor = difference / _camera.transform.forward.y;

	        var newPosition = transform.position + _camera.transform.forward * yFactor;
	        // SmoothStep yields negative degrees per second, from a tenth of _rotationSpeed to all
	        // of it as _tRotation grows, so Q (direction -1) turns by a positive angle and E by a
	        // negative one; with speed 100 the turn starts at 10 degrees per second and reaches
	        // 100 after one second.
	        _transform.RotateAround(newPosition, Vector3.up, direction * Time.unscaledDeltaTime * (Mathf.SmoothStep(-_rotationSpeed * .1f, -_rotationSpeed, _tRotation)));
		}
    }
}
