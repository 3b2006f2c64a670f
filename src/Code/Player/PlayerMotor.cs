/*
 * Moves a CharacterController from UserInputService input and animates a procedural walk on top of
 * that movement. FixedUpdate applies gravity, ramps an acceleration value between 0 and 1, moves
 * along the input relative to the transform, eases a separate facing toward the travel direction
 * and measures a smoothed horizontal velocity. Update then uses that velocity for the legs: steps
 * in progress advance, at most one new step starts per frame, each IK target is written, and the
 * mesh is leaned, rolled, swayed and bobbed. Each foot keeps a home point in the facing frame
 * taken at startup, landing spots come from downward raycasts, and FootPlanted reports each
 * finished step.
 */
using System;
using Code.Input;
using UnityEngine;

namespace Code.Player
{
    public class PlayerMotor : MonoBehaviour
    {
        /// <summary>
        /// Maps the 0..1 ramp in _acceleration to the speed multiplier used in Move.
        /// </summary>
        [SerializeField] private AnimationCurve _accelerationCurve;
        [SerializeField] private CharacterController _controller;
        [SerializeField] private LayerMask _groundedMask;
        [SerializeField] private Transform _mesh;

        [Header("Movement")]
        [SerializeField] private float _gravity = 10f;
        [SerializeField] private float _speed = 5f;
        [SerializeField] private float _rotationSpeed = 5f;

        [Header("Legs - References")]
        [SerializeField] private Foot[] _feet = new Foot[2];

        [Header("Legs - Stride")]
        [Tooltip("Half stride (m) at walking speed: the foot lands this far AHEAD of home and lifts this far BEHIND it.")]
        [SerializeField] private float _minHalfStride = 0.12f;
        [Tooltip("Half stride (m) at full speed. Roughly 0.4-0.5x leg length looks natural.")]
        [SerializeField] private float _maxHalfStride = 0.4f;
        [Tooltip("Step duration (s) at standstill / slow speed.")]
        [SerializeField] private float _stepTime = 0.2f;
        [Tooltip("Step duration (s) at full speed. Steps get quicker as the player speeds up.")]
        [SerializeField] private float _minStepTime = 0.12f;
        /// <summary>
        /// Peak lift at mid-step, from the sine arc in UpdateStep.
        /// </summary>
        [SerializeField] private float _stepHeight = 0.15f;
        [Tooltip("Speed (m/s) above which the player counts as moving.")]
        [SerializeField] private float _minMoveSpeed = 0.15f;

        [Header("Legs - Triggers")]
        [Tooltip("While moving: a foot also steps if it drifts sideways from home by this much (turning, strafing).")]
        [SerializeField] private float _lateralThreshold = 0.3f;
        [Tooltip("While standing still: a foot steps back to home when it is this far away.")]
        [SerializeField] private float _idleThreshold = 0.2f;
        [Tooltip("If a foot is this far from home it steps immediately, even if the other foot is mid-step.")]
        [SerializeField] private float _maxStretch = 0.75f;
        [Tooltip("0 = a foot may step as soon as the other foot is planted. Higher = wait until the other foot has moved further back, giving a clean left/right alternation.")]
        [Range(0f, 1f)]
        [SerializeField] private float _alternationGate = 0.5f;

        [Header("Legs - Landing spot")]
        [Tooltip("Radius (m) of the random offset around the landing spot. Never lands backwards while moving.")]
        [SerializeField] private float _randomRadius = 0.1f;
        [Tooltip("Random radius multiplier while standing still.")]
        [SerializeField] private float _idleRandomMultiplier = 0.25f;
        
        [Header("Legs - Ground")]
        [SerializeField] private LayerMask _footGroundMask = ~0;
        [Tooltip("Rays start this far above the player's pivot.")]
        [SerializeField] private float _rayHeight = 1.0f;
        [Tooltip("Rays reach this far below the player's pivot.")]
        [SerializeField] private float _rayDepth = 1.5f;

        [Header("Legs - Smoothing")]
        [SerializeField] private float _footRotationSpeed = 15f;
        [SerializeField] private float _velocitySmoothing = 10f;

        [Header("Body - Wobble")]
        [SerializeField] private bool _enableBodyWobble = true;
        [Tooltip("Forward lean (degrees) at full speed.")]
        [SerializeField] private float _forwardLean = 8f;
        [Tooltip("Roll (degrees) toward the supporting foot while the other foot swings. Use a negative value if it leans the wrong way.")]
        [SerializeField] private float _sideRoll = 5f;
        [Tooltip("Sideways shift (m) toward the supporting foot at full speed.")]
        [SerializeField] private float _sideSway = 0.04f;
        [Tooltip("Downward kick on every footfall (m/s at full speed). Makes the body dip and bounce.")]
        [SerializeField] private float _landingDip = 0.6f;
        [SerializeField] private float _bobStiffness = 180f;
        [SerializeField] private float _bobDamping = 12f;
        [Tooltip("How quickly lean / roll / sway follow their targets.")]
        [SerializeField] private float _wobbleSmoothing = 10f;

        /// <summary>
        /// Raised with the foot's index and landing point when a step completes.
        /// </summary>
        public event Action<int, Vector3> FootPlanted;

        private Quaternion _targetDirection = Quaternion.identity;

        /// <summary>
        /// _acceleration changes by 2 per second, so going from 0 to full, or from full to 0, takes
        /// 0.5 s.
        /// </summary>
        private const float ACCELERATION_COEFFICIENT = 2f;
        
        private UserInputService _inputService;
        private float _acceleration;
        /// <summary>
        /// Smoothed horizontal velocity from MeasureVelocity; the legs and the body wobble depend
        /// on it.
        /// </summary>
        private Vector3 _velocity;
        private Vector2 _moveDirection;
        private Vector3 _lastPosition;
        /// <summary>
        /// Facing of the mesh and the foot homes, eased toward _targetDirection; the transform's
        /// own rotation is not changed by this class.
        /// </summary>
        private Quaternion _facing;

        /// <summary>
        /// Mesh pivot in the transform's local space at startup; MeshBase turns it back into world
        /// space so body offsets are added around it.
        /// </summary>
        private Vector3 _meshLocalStart;

        private float _lean;
        private float _roll;
        private float _sway;
        private float _bob;
        private float _bobVelocity;

        [Serializable]
        private class Foot
        {
            [Tooltip("The TARGET transform of the Two Bone IK Constraint (not the constraint object itself).")]
            public Transform ikTarget;

            [NonSerialized] public Vector3 localHome;
            /// <summary>
            /// Height of the IK target above the ground along the normal at startup, added again on
            /// every landing so the ankle keeps its height.
            /// </summary>
            [NonSerialized] public float heightOffset;
            /// <summary>
            /// Startup IK rotation relative to BaseRotation, so the ground-aligned rotation keeps
            /// the rig's original foot pose.
            /// </summary>
            [NonSerialized] public Quaternion rotationOffset;
            [NonSerialized] public Vector3 planted;
            [NonSerialized] public Vector3 current;
            [NonSerialized] public Quaternion currentRotation;
            [NonSerialized] public bool isStepping;
            [NonSerialized] public float stepTimer;
            [NonSerialized] public Vector3 stepFrom;
            [NonSerialized] public Vector3 stepTo;
            [NonSerialized] public float stepDuration;
            /// <summary>
            /// Zero for idle steps, so LandingTarget adds no forward lead.
            /// </summary>
            [NonSerialized] public float halfStride;
            [NonSerialized] public Vector3 randomOffset;
            [NonSerialized] public Vector3 normal = Vector3.up;
            [NonSerialized] public Vector3 facing = Vector3.forward;
        }

        private void Awake()
        {
            // Read once here, so a UserInputService must already have run OnEnable.
            _inputService = UserInputService.Instance;
            _lastPosition = transform.position;
            _facing = _mesh.rotation;
            _meshLocalStart = transform.InverseTransformPoint(_mesh.position);
            // InitFeet uses _facing and _meshLocalStart, so it must run after they are set.
            InitFeet();
        }

        private void FixedUpdate()
        {
            ApplyGravity();

            if (_inputService.IsMoving)
            {
                // Kept after release, so the player slows to a stop along its last direction.
                _moveDirection = _inputService.Direction;
                SetRotationTarget(_inputService.Direction);
                Accelerate();
            }
            else
            {
                Deaccelerate();
            }

            // Also runs when there is no input, so the last direction decays with the curve-scaled
            // speed instead of stopping dead.
            Move(_moveDirection);

            // With a 0.02 s step and rotation speed 5, each step closes 10% of the remaining
            // angle.
            _facing = Quaternion.Lerp(_facing, _targetDirection, Time.fixedDeltaTime * _rotationSpeed);

            // Runs after both moves, so the velocity covers this step's full displacement before
            // its height is dropped.
            MeasureVelocity();
        }

        private void Accelerate()
        {
            _acceleration += ACCELERATION_COEFFICIENT * Time.fixedDeltaTime;
            if (_acceleration >= 1f)
                _acceleration = 1f;
        }

        private void Deaccelerate()
        {
            _acceleration -= ACCELERATION_COEFFICIENT * Time.fixedDeltaTime;
            if (_acceleration <= 0f)
                _acceleration = 0f;
        }

        private void Move(Vector2 direction)
        {
            // Direction is relative to the transform, not _facing; with input (0,1), speed 5, dt
            // 0.02 and curve value 1, the controller moves 0.1 m forward.
            Vector3 movement =
                (transform.right * direction.x + transform.forward * direction.y) *
                (_speed * Time.fixedDeltaTime * _accelerationCurve.Evaluate(_acceleration));

            _controller.Move(movement);
        }

        private bool IsGrounded()
        {
            // Only ground the tiny sphere already touches at the pivot counts; a cast would pass
            // over it, as casts ignore what they start inside.
            return Physics.CheckSphere(transform.position, 0.01f, _groundedMask);
        }

        private void ApplyGravity()
        {
            if (IsGrounded()) return;

            _controller.Move(-transform.up * (_gravity * Time.fixedDeltaTime));
        }

        private void SetRotationTarget(Vector3 direction)
        {
            // Uses the same transform-relative mapping as Move, so the facing turns toward the
            // real travel direction.
            Vector3 movementDirection = transform.right * direction.x + transform.forward * direction.y;
            _targetDirection = Quaternion.LookRotation(movementDirection, Vector3.up);
        }

        private void MeasureVelocity()
        {
            Vector3 currentPosition = transform.position;
            Vector3 measured = (currentPosition - _lastPosition) / Time.fixedDeltaTime;
            measured.y = 0f;
            _lastPosition = currentPosition;

            // Exponential smoothing that does not depend on step length: with smoothing 10 and dt
            // 0.02, each step closes about 18% of the gap.
            _velocity = Vector3.Lerp(_velocity, measured,
                1f - Mathf.Exp(-_velocitySmoothing * Time.fixedDeltaTime));
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            // Steps in progress advance first, so a foot that lands this frame already counts as
            // planted in TryStartStep.
            for (int i = 0; i < _feet.Length; i++)
            {
                if (_feet[i].isStepping)
                {
                    UpdateStep(i, dt);
                }
            }

            TryStartStep();

            foreach (Foot foot in _feet)
            {
                ApplyToIk(foot, dt);
            }

            // Runs last so the roll uses this frame's isStepping flags and any landing dip.
            UpdateBody(dt);
        }

        private void InitFeet()
        {
            foreach (Foot foot in _feet)
            {
                // Stops at the first bad entry; with the component disabled, its Update and
                // FixedUpdate stop running.
                if (foot == null || foot.ikTarget == null)
                {
                    Debug.LogError("PlayerMotor: a foot has no IK target assigned.", this);
                    enabled = false;
                    return;
                }

                Vector3 seedWorld = foot.ikTarget.position;
                // Rotated into the facing frame so HomePosition can rotate it back as _facing
                // turns.
                foot.localHome = Quaternion.Inverse(_facing) * (seedWorld - MeshBase());

                foot.planted = seedWorld;
                foot.current = seedWorld;
                foot.facing = _facing * Vector3.forward;
                foot.currentRotation = foot.ikTarget.rotation;

                // If no ground is hit, the normal stays up and heightOffset stays 0.
                if (SampleGround(seedWorld, out Vector3 groundPoint, out Vector3 n))
                {
                    foot.normal = n;
                    foot.heightOffset = Vector3.Dot(seedWorld - groundPoint, n);
                }

                foot.rotationOffset = Quaternion.Inverse(BaseRotation(foot)) * foot.ikTarget.rotation;
            }
        }

        private void TryStartStep()
        {
            float speed = _velocity.magnitude;
            bool moving = speed > _minMoveSpeed;
            // Example: at 2.5 m/s with _speed 5 the ratio is 0.5, giving a half stride of 0.26 m
            // and a 0.16 s step.
            float speedRatio = Mathf.Clamp01(speed / _speed);

            float halfStride = Mathf.Lerp(_minHalfStride, _maxHalfStride, speedRatio);
            float duration = Mathf.Lerp(_stepTime, _minStepTime, speedRatio);
            Vector3 dir = moving ? _velocity / speed : Vector3.zero;

            // Stepping feet are skipped below, so a busy foot found here is always a different
            // foot.
            bool otherFootBusy = false;
            for (int i = 0; i < _feet.Length; i++)
            {
                if (_feet[i].isStepping)
                {
                    otherFootBusy = true;
                    break;
                }
            }

            int bestIndex = -1;
            float bestDistance = 0f;

            for (int i = 0; i < _feet.Length; i++)
            {
                Foot foot = _feet[i];
                if (foot.isStepping) continue;

                Vector3 home = HomePosition(foot);
                // How far the body has carried this foot's home away from where the foot is
                // planted, on the ground plane.
                Vector3 offset = home - foot.planted;
                offset.y = 0f;
                float unsupported = offset.magnitude;

                bool emergency = unsupported > _maxStretch;

                bool wantsStep;
                if (moving)
                {
                    // Splits the offset into travel and sideways parts: with home 0.3 m ahead and
                    // 0.1 m to the side, a 0.26 m half stride triggers a step.
                    float forward = Vector3.Dot(offset, dir);
                    float lateral = (offset - dir * forward).magnitude;
                    wantsStep = forward > halfStride || lateral > _lateralThreshold;
                }
                else
                {
                    wantsStep = unsupported > _idleThreshold;
                }

                if (!wantsStep && !emergency) continue;
                // Ordinary steps wait for the other feet; an emergency step skips both checks.
                if (!emergency)
                {
                    if (otherFootBusy) continue;
                    if (moving && !OtherFeetAllowStep(i, dir, halfStride)) continue;
                }

                // Picks the most stretched candidate; on a tie the lower index keeps the spot.
                if (unsupported > bestDistance)
                {
                    bestDistance = unsupported;
                    bestIndex = i;
                }
            }

            if (bestIndex >= 0)
            {
                BeginStep(_feet[bestIndex], moving, halfStride, duration);
            }
        }

        /// <summary>
        /// Allows a step only when no other foot is stepping and each has fallen far enough behind
        /// its planted point.
        /// </summary>
        private bool OtherFeetAllowStep(int index, Vector3 dir, float halfStride)
        {
            for (int i = 0; i < _feet.Length; i++)
            {
                if (i == index) continue;

                if (_feet[i].isStepping) return false;

                Vector3 offset = HomePosition(_feet[i]) - _feet[i].planted;
                offset.y = 0f;

                // With half stride 0.3 and gate 0.5, a foot still planted more than 0.15 m ahead
                // of its home along the motion blocks the step.
                if (Vector3.Dot(offset, dir) < -halfStride * _alternationGate) return false;
            }

            return true;
        }

        private void BeginStep(Foot foot, bool moving, float halfStride, float duration)
        {
            Vector3 dir = MoveDirection();

            // Moving jitter uses the full 0.1 m radius; idle jitter uses 0.025 m.
            float radius = _randomRadius * (moving ? 1f : _idleRandomMultiplier);
            Vector2 planar = UnityEngine.Random.insideUnitCircle * radius;
            Vector3 randomOffset = new Vector3(planar.x, 0f, planar.y);

            if (moving)
            {
                float along = Vector3.Dot(randomOffset, dir);
                // Mirrors a backward component to the front, so an offset 0.05 m behind becomes
                // 0.05 m ahead and never shortens the step.
                if (along < 0f) randomOffset -= 2f * along * dir;
            }

            foot.randomOffset = randomOffset;
            foot.halfStride = moving ? halfStride : 0f;
            foot.stepDuration = duration;

            // Aims with the full step time, predicting where the home point will be when the foot
            // lands.
            Vector3 target = LandingTarget(foot, duration);
            // With no ground under the target the step does not start, and TryStartStep can try
            // again next frame.
            if (!SampleGround(target, out Vector3 newPlanted, out Vector3 normal)) return;

            foot.stepFrom = foot.planted;
            foot.stepTo = newPlanted + normal * foot.heightOffset;
            foot.normal = normal;
            foot.stepTimer = 0f;
            foot.isStepping = true;
        }

        private void UpdateStep(int index, float dt)
        {
            Foot foot = _feet[index];
            foot.stepTimer += dt;

            float t = Mathf.Clamp01(foot.stepTimer / foot.stepDuration);

            // Re-aims every frame with the remaining time, so the landing follows changes in
            // velocity; at the end the prediction term reaches zero.
            float remaining = Mathf.Max(0f, foot.stepDuration - foot.stepTimer);
            if (SampleGround(LandingTarget(foot, remaining), out Vector3 refinedPlanted, out Vector3 normal))
            {
                foot.stepTo = refinedPlanted + normal * foot.heightOffset;
                foot.normal = normal;
            }

            // SmoothStep eases in and out; the sine adds a lift that is zero at both ends and
            // _stepHeight at t = 0.5.
            Vector3 position = Vector3.Lerp(foot.stepFrom, foot.stepTo, Mathf.SmoothStep(0f, 1f, t));
            position += Vector3.up * (Mathf.Sin(t * Mathf.PI) * _stepHeight);

            foot.current = position;
            foot.facing = _facing * Vector3.forward;

            if (t >= 1f)
            {
                foot.isStepping = false;
                foot.planted = foot.stepTo;
                foot.current = foot.stepTo;

                if (_enableBodyWobble)
                {
                    // At full speed a landing takes 0.6 m/s off the bob velocity, and the spring
                    // in UpdateBody springs back from it.
                    _bobVelocity -= _landingDip * Mathf.Clamp01(_velocity.magnitude / _speed);
                }

                FootPlanted?.Invoke(index, foot.stepTo);
            }
        }

        private Vector3 LandingTarget(Foot foot, float remainingTime)
        {
            // Example: at 2.5 m/s with 0.16 s left, the target lies 0.4 m of predicted travel plus
            // a 0.26 m half stride ahead of home, plus jitter.
            return HomePosition(foot)
                   + _velocity * remainingTime
                   + MoveDirection() * foot.halfStride
                   + foot.randomOffset;
        }

        private Vector3 MoveDirection()
        {
            float speed = _velocity.magnitude;
            // Uses the same threshold as the moving test in TryStartStep.
            return speed > _minMoveSpeed ? _velocity / speed : Vector3.zero;
        }

        private void UpdateBody(float dt)
        {
            // With wobble off, lean, roll and sway ease back to 0, and the bob spring gets no
            // landing dips.
            float speedRatio = _enableBodyWobble
                ? Mathf.Clamp01(_velocity.magnitude / _speed)
                : 0f;

            float follow = 1f - Mathf.Exp(-_wobbleSmoothing * dt);

            float roll = 0f;
            int swingingCount = 0;
            for (int i = 0; i < _feet.Length; i++)
            {
                if (!_feet[i].isStepping) continue;
                swingingCount++;
                // A foot with negative localHome.x gives roll +1, shifting the body toward +x, the
                // side of the planted foot.
                roll = -Mathf.Sign(_feet[i].localHome.x);
            }

            // Roll and sway only apply when exactly one foot swings; with none or several they
            // ease back to 0.
            if (swingingCount != 1) roll = 0f;

            _lean = Mathf.Lerp(_lean, _forwardLean * speedRatio, follow);
            _roll = Mathf.Lerp(_roll, -roll * _sideRoll * speedRatio, follow);
            _sway = Mathf.Lerp(_sway, roll * _sideSway * speedRatio, follow);

            // Caps the spring step at 0.033 s so a long frame cannot make it overshoot; velocity
            // is updated before position.
            float simDt = Mathf.Min(dt, 0.033f);
            _bobVelocity += (-_bobStiffness * _bob - _bobDamping * _bobVelocity) * simDt;
            _bob += _bobVelocity * simDt;

            // Lean pitches about the facing's x axis and roll turns about its z axis.
            _mesh.rotation = _facing * Quaternion.Euler(_lean, 0f, _roll);
            _mesh.position = MeshBase() + _facing * new Vector3(_sway, _bob, 0f);
        }

        private void ApplyToIk(Foot foot, float dt)
        {
            // Ground-aligned facing combined with the startup pose, eased in with frame-rate
            // independent smoothing.
            Quaternion desiredRotation = BaseRotation(foot) * foot.rotationOffset;
            foot.currentRotation = Quaternion.Slerp(foot.currentRotation, desiredRotation,
                1f - Mathf.Exp(-_footRotationSpeed * dt));

            foot.ikTarget.SetPositionAndRotation(foot.current, foot.currentRotation);
        }

        private Quaternion BaseRotation(Foot foot)
        {
            // Flattens the facing onto the ground plane and falls back to world forward when the
            // facing is almost parallel to the normal.
            Vector3 flatFacing = Vector3.ProjectOnPlane(foot.facing, foot.normal);
            if (flatFacing.sqrMagnitude < 0.0001f)
            {
                flatFacing = Vector3.ProjectOnPlane(Vector3.forward, foot.normal);
            }

            return Quaternion.LookRotation(flatFacing.normalized, foot.normal);
        }

        private Vector3 MeshBase()
        {
            return transform.TransformPoint(_meshLocalStart);
        }

        private Vector3 HomePosition(Foot foot)
        {
            return MeshBase() + _facing * foot.localHome;
        }

        private static float HorizontalDistance(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }

        private bool SampleGround(Vector3 around, out Vector3 point, out Vector3 normal)
        {
            // Starts _rayHeight above the pivot at the target's x and z and reaches _rayDepth
            // below it, 2.5 m in all with the defaults.
            Vector3 origin = new Vector3(around.x, transform.position.y + _rayHeight, around.z);

            if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, _rayHeight + _rayDepth,
                    _footGroundMask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
                normal = hit.normal;
                return true;
            }

            // On a miss the input point and an up normal come back; callers check the return value
            // first.
            point = around;
            normal = Vector3.up;
            return false;
        }

        private void OnDrawGizmosSelected()
        {
            // Foot state is only set up once the game runs, so nothing is drawn in edit mode.
            if (!Application.isPlaying || _feet == null) return;

            foreach (Foot foot in _feet)
            {
                if (foot == null || foot.ikTarget == null) continue;

                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(HomePosition(foot), 0.05f);

                Gizmos.color = foot.isStepping ? Color.red : Color.green;
                Gizmos.DrawWireSphere(foot.planted, 0.06f);

                if (foot.isStepping)
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawLine(foot.stepFrom, foot.stepTo);
                    Gizmos.DrawWireSphere(foot.stepTo, 0.04f);
                }
            }
        }
    }
}
