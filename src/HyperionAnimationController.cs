/*
 * Animates a turret-like model in response to the perks it launches. Cannon shots and rocket
 * volleys first turn the gun toward the target and then fire. Drone perks play a slot-opening clip
 * and fly a pooled drone object to the target. AddPerkAnimation sorts each perk by type and either
 * starts it at once or queues it behind the active one, with separate queues for the gun and for
 * the drone slot. Each Update advances the gun state machine, then the drone slot, then every
 * in-flight shell, rocket or drone held in one shared movement set. ResetAllStates returns pooled
 * objects, unsubscribes destroy handlers and clears every queue and timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class HyperionAnimationController : MonoBehaviour
{
    /// <summary>
    /// Seconds the gun spends turning toward a target before its fire phase starts.
    /// </summary>
    private const float GUN_TARGETING_TIME = 0.25f;
    private const float DRONE_DEPLOY_TIMELENGHT = 0.5f;
    private const float DRONE_TARGET_MOVE_TIMELENGHT = 0.5f;
    private const float DRONE_EXPLOSION_TIMELENGHT = 0.5f;
    /// <summary>
    /// World Y given to a drone's target point, because deploy positions are 2D map cells turned
    /// into vectors by ToVector3_XZ.
    /// </summary>
    private const float DRONE_HEIGHT_POS = 8.0f;
    /// <summary>
    /// Pool code used to request the drone's explosion object once its after-destroy wait ends.
    /// </summary>
    private const string DRONE_SELF_DESTROY_EFFECT_NAME = "11101";
    private const float CANNON_FIRE_ANIMATION_TIMELENGHT = 0.8f;
    /// <summary>
    /// Pool code for cannon shells; the rocket code on the next line plays the same role for
    /// rockets.
    /// </summary>
    private const int CANNON_FIRE_BULLET_CODE = 1002200;
    private const int ROCKET_BULLET_CODE = 1002000;

    /// <summary>
    /// Sound names are passed to MasterAudio by Play3DSound.
    /// </summary>
    private const string DRONE_SELF_DESTROY_EFFECT_SOUND_NAME = "2002000.explosion";
    private const string CANNON_FIRE_SOUND_NAME = "1001000.bullet";
    private const string ROCKET_LAUNCH_SOUND_NAME = "1010400.bullet";

    [SerializeField]
    public Transform HorizontalGunTransform;
    [SerializeField]
    public Transform VerticalGunTransform;
    public Transform CannonFireEffect;
    public Transform RocketFireEffect;
    public Transform DroneSlotEffect;
    public Transform DroneStartPointMoveTransform;
    public Transform DroneFirstPointMoveTransform;
    public Transform RocketFireLeft;
    public Transform RocketFireRight;
    public GameObject RootAnimation;
    public string GunIdleAnimationClipName;
    public string DroneSlotAnimationClipName;
    /// <summary>
    /// Maps the distance from the horizontal gun pivot to the target point onto a pitch angle in
    /// degrees, which FindTargetRotation applies around Vector3.left.
    /// </summary>
    public AnimationCurve DistanceGunAngleXYFunc;

    /// <summary>
    /// Only IDLE, TARGETING and FIRE exist; any state other than IDLE means a gun perk is active
    /// and new gun perks get queued.
    /// </summary>
    private GUN_ANNIMATUIN_STATE_ENUM m_gunAnimationState;
    private PerkAnimationDesc m_currentActiveGunAnimation;

    /// <summary>
    /// Seconds spent in the current gun state; time past a phase end is carried into the next phase
    /// instead of being dropped.
    /// </summary>
    private float m_currentGunStateTime;

    /// <summary>
    /// Seconds into the current drone slot cycle, compared against m_droneAnimationLenght.
    /// </summary>
    private float m_currentSlotAnimationTime;

    /// <summary>
    /// Set on the first drone-slot update and cleared by ResetAllStates.
    /// </summary>
    private bool m_openSlotEffectDeployed;
    //flag for show shooting drone effect
    private bool m_droneDeployed;

    /// <summary>
    /// This class assigns only CLOSE and OPENING; any value other than CLOSE means a drone cycle is
    /// running, so new drone perks are queued.
    /// </summary>
    private DRONE_SLOT_ANIMATION_STATE_ENUM m_droneAnimationState; 
    private PerkAnimationDesc m_currentActiveDroneAnimation;
    private Animation m_droneSlotAnimation;

    /// <summary>
    /// Every shell, rocket and drone currently being animated; UpdatePerkState advances each one
    /// every frame and removes finished ones after its loop.
    /// </summary>
    private HashSet<PerkMovement> m_perkMovementSet = new HashSet<PerkMovement>();

    /// <summary>
    /// Maps a drone's perk object to its movement while the class is subscribed to that object's
    /// Destroyed event, so the handler can find the movement and ReleasePerkMovement can
    /// unsubscribe.
    /// </summary>
    private Dictionary<MapObject, PerkMovement> m_onDestroyHelpDictionary = new Dictionary<MapObject, PerkMovement>();

    /// <summary>
    /// Start and target rotations for the targeting lerp; the horizontal pair are world rotations,
    /// the vertical pair local rotations.
    /// </summary>
    private Quaternion m_startGunHorizontalRotation = Quaternion.identity;
    private Quaternion m_targetGunHorizontalRotation = Quaternion.identity;
    private Quaternion m_startGunVerticalRotation = Quaternion.identity;
    private Quaternion m_targetGunVerticalRotation = Quaternion.identity;

    /// <summary>
    /// Perks waiting for the gun or the drone slot, dequeued in arrival order when the active one
    /// finishes.
    /// </summary>
    private Queue<PerkAnimationDesc> m_gunPerkAnimationQueue = new Queue<PerkAnimationDesc>();
    private Queue<PerkAnimationDesc> m_dronePerkAnimationQueue = new Queue<PerkAnimationDesc>();

    /// <summary>
    /// Length in seconds of the drone slot clip, filled by TryInitAnimationData; it keeps 1.0 if no
    /// Animation component is found.
    /// </summary>
    private float m_droneAnimationLenght = 1.0f;


    /// <summary>
    /// Stops all three effects and returns both gun parts to identity. It samples both slot clips
    /// at time zero and stops the slot animation. It then releases every tracked movement before
    /// clearing the set, which sends pooled objects back and unsubscribes destroy handlers.
    /// </summary>
    public void ResetAllStates()
    {
        StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE);
        StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH);
        StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH);


        HorizontalGunTransform.localRotation = Quaternion.identity;
        VerticalGunTransform.localRotation = Quaternion.identity;
        TryInitAnimationData();
        if (m_droneSlotAnimation != null)
        {
            ResetAnimationClipByName(m_droneSlotAnimation, GunIdleAnimationClipName);
            ResetAnimationClipByName(m_droneSlotAnimation, DroneSlotAnimationClipName);
            m_droneSlotAnimation.Stop();
        }
        m_gunPerkAnimationQueue.Clear();
        m_dronePerkAnimationQueue.Clear();
        // The release must come before the clear, because it needs each movement's pooled objects
        // and dictionary entry to undo them.
        foreach (PerkMovement movement in m_perkMovementSet)
        {
            ReleasePerkMovement(movement);
        }
        m_perkMovementSet.Clear();

        m_onDestroyHelpDictionary.Clear();

        m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.IDLE;
        m_currentActiveGunAnimation = null;
        m_currentGunStateTime = 0.0f;
        m_droneAnimationState = DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE;
        m_currentActiveDroneAnimation = null;
        m_currentSlotAnimationTime = 0.0f;
        m_droneDeployed = false;
        m_openSlotEffectDeployed = false;
    }

    public void SetHyperionToAttackState()
    {
        ResetAllStates();
    }

    /// <summary>
    /// Same as a full reset, then starts the idle clip on the slot animation.
    /// </summary>
    public void SetHyperionToWaitState()
    {
        ResetAllStates();
        if (m_droneSlotAnimation != null)
        {
            m_droneSlotAnimation.Play(GunIdleAnimationClipName);
        }
    }

    /// <summary>
    /// Sorts by ClassId: 2000 becomes a rocket launch, 2200 a cannon shot, and any other id a drone
    /// launch.
    /// </summary>
    public void AddPerkAnimation(MapObject in_perk)
    {
        TryInitAnimationData();
        HYPERION_ANNIMATUIN_TYPE_ENUM type = HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH;

        switch (in_perk.ClassId)
        {
            case 2000:
                type = HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH;
                break;
            case 2200:
                type = HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE;
                break;
        }

        // The perk's Position at this moment becomes the aim point for the turn and for the flight
        // target.
        PerkAnimationDesc desc = new PerkAnimationDesc(in_perk, in_perk.Position, type);
        if (type == HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH)
        {
            // A drone that arrives while the slot is busy waits in the queue; otherwise a new slot
            // cycle starts now with its timer at zero.
            if (m_droneAnimationState != DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE)
            {
                m_dronePerkAnimationQueue.Enqueue(desc);
            }
            else
            {
                m_currentSlotAnimationTime = 0;
                m_droneAnimationState = DRONE_SLOT_ANIMATION_STATE_ENUM.OPENING;
                m_currentActiveDroneAnimation = desc;

                // TryInitAnimationData above has already read this clip's length into
                // m_droneAnimationLenght.
                m_droneSlotAnimation.Play(DroneSlotAnimationClipName);
            }
        }
        else
        {
            // activate_time is read as milliseconds and scaled to seconds, so 1250 becomes 1.25;
            // if the key is missing it counts as 0.
            float activetimeInSeconds = 0.001f * (int)DictionaryUtils.GetValueOrDefault(in_perk.Properties, "activate_time", 0);
            // The turn toward the target eats into the perk's activation time, so the fire phase
            // gets the remainder. For example, 1.25 s minus 0.25 s leaves 1.0 s. A short or
            // missing activate_time makes this zero, which ends the fire phase on the
            // next frame.
            desc.activateTimeWithoutTargeting = Mathf.Max(0.0f, activetimeInSeconds - GUN_TARGETING_TIME);

            // The gun handles one perk at a time; later perks wait until the active one leaves its
            // fire phase.
            if (m_gunAnimationState != GUN_ANNIMATUIN_STATE_ENUM.IDLE)
            {
                m_gunPerkAnimationQueue.Enqueue(desc);
            }
            else
            {
                m_currentGunStateTime = 0.0f;
                m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.TARGETING;
                m_currentActiveGunAnimation = desc;

                // Rotation targets are captured from the gun's current pose, so the turn starts
                // from wherever the gun points now.
                FindTargetRotation();
            }
        }
    }

    /// <summary>
    /// The gun and the slot run first, so movements they create this frame get their first advance
    /// in the same frame.
    /// </summary>
    public void Update()
    {
        UpdeteGunPerks();
        UpdateDronePerks();
        UpdatePerkState();
    }

    /// <summary>
    /// Adds the frame time, then loops so that one long frame can pass through several phase ends.
    /// Example: a fire phase of 0.1 s with a 0.4 s frame from the start of targeting gives 0.4/0.25
    /// = 1.6, so FIRE begins with 0.15 s; then 0.15/0.1 = 1.5 ends the fire phase in the same
    /// frame.
    /// </summary>
    private void UpdeteGunPerks()
    {
        if (m_gunAnimationState != GUN_ANNIMATUIN_STATE_ENUM.IDLE)
        {
            m_currentGunStateTime += Time.deltaTime;
            float progress = 0.0f;
            // Every branch that does not finish a phase breaks out; resetting progress to 0 after
            // a transition keeps the loop going.
            while (progress <= 1)
            {
                if (m_gunAnimationState == GUN_ANNIMATUIN_STATE_ENUM.TARGETING)
                {
                    progress = m_currentGunStateTime / GUN_TARGETING_TIME;
                    if (progress > 1.0f)
                    {
                        if (m_gunAnimationState != GUN_ANNIMATUIN_STATE_ENUM.FIRE)
                        {
                            HorizontalGunTransform.rotation = m_targetGunHorizontalRotation;
                            VerticalGunTransform.localRotation = m_targetGunVerticalRotation;
                        }
                        m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.FIRE;
                        // Subtracting instead of zeroing counts the overshoot toward the fire
                        // phase.
                        m_currentGunStateTime -= GUN_TARGETING_TIME;
                        HorizontalGunTransform.rotation = m_targetGunHorizontalRotation;
                        progress = 0.0f;

                        // The effect starts and the projectile movements are created exactly once
                        // per target, at the moment targeting ends.
                        StartEffect(m_currentActiveGunAnimation.type);

                        if (m_currentActiveGunAnimation.type == HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE)
                        {
                            StartCannonFireBulletMove(m_currentActiveGunAnimation);
                        }
                        else
                        {
                            // Drones never enter the gun queue, so any gun perk that is not a
                            // cannon shot is a rocket volley.
                            StartRocketChargeMove(m_currentActiveGunAnimation);
                        }
                    }
                    else
                    {
                        // Interpolates from the captured start pose; for example, 0.1 s into
                        // targeting gives 0.1/0.25 = 0.4 of the turn.
                        HorizontalGunTransform.rotation = Quaternion.Lerp(m_startGunHorizontalRotation, m_targetGunHorizontalRotation, progress);
                        VerticalGunTransform.localRotation = Quaternion.Lerp(m_startGunVerticalRotation, m_targetGunVerticalRotation, progress);
                        break;
                    }
                }
                else
                {
                    progress = m_currentGunStateTime / m_currentActiveGunAnimation.activateTimeWithoutTargeting;
                    if (progress > 1.0f)
                    {
                        // The effect is switched off before the next perk is picked, so a
                        // following perk of the same type turns it on again when its own targeting
                        // ends.
                        StopEffect(m_currentActiveGunAnimation.type);

                        if (m_gunPerkAnimationQueue.Count > 0)
                        {
     
                            m_currentGunStateTime -= m_currentActiveGunAnimation.activateTimeWithoutTargeting;
                            m_currentActiveGunAnimation = m_gunPerkAnimationQueue.Dequeue();

                            m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.TARGETING;
                            // The finished perk's leftover time is carried into the next perk's
                            // targeting phase.
                            FindTargetRotation();
                        }
                        else
                        {
                            // Going idle sets the timer to zero, so any leftover time is dropped.
                            m_currentActiveGunAnimation = null;
                            m_gunAnimationState = GUN_ANNIMATUIN_STATE_ENUM.IDLE;
                            m_currentGunStateTime = 0.0f;
                            break;
                        }
                        progress = 0.0f;
                    }
                    else
                    {
                        break;
                    }
                }

            }
        }

    }


    /// <summary>
    /// Runs the slot cycle. Halfway through the clip length it spawns the drone and turns on the
    /// launch effect; past the full length it stops the clip and the effect. A queued drone then
    /// replays the clip without going through CLOSE. Example: with a 1.2 s clip, the drone spawns
    /// once more than 0.6 s has passed and the cycle ends past 1.2 s.
    /// </summary>
    private void UpdateDronePerks()
    {
        if (m_droneAnimationState != DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE)
        {
            // The slot Animation may be resolved here if it was missing earlier; without it the
            // cycle does not advance at all.
            TryInitAnimationData();
            if (m_droneSlotAnimation != null)
            {
                m_currentSlotAnimationTime += Time.deltaTime;

                float progress = m_currentSlotAnimationTime / m_droneAnimationLenght;


                if (!m_openSlotEffectDeployed)
                {
                    m_openSlotEffectDeployed = true;
                }

                if (!m_droneDeployed && progress > 0.5f)
                {
                    m_droneDeployed = true;
                    StartDroneMove(m_currentActiveDroneAnimation);
                    StartEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH);
                }

                if (progress > 1.0f)
                {
                    m_droneSlotAnimation.Stop();
                    // Unlike the gun, the slot timer restarts from zero instead of carrying the
                    // overshoot.
                    m_currentSlotAnimationTime = 0.0f;
                    StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH);
                    // Cleared so the next queued drone spawns at its own halfway point.
                    m_droneDeployed = false;
                    if (m_dronePerkAnimationQueue.Count > 0)
                    {
                        m_currentActiveDroneAnimation = m_dronePerkAnimationQueue.Dequeue();
                        m_droneSlotAnimation.Play(DroneSlotAnimationClipName);
                    }
                    else
                    {
                        m_currentActiveDroneAnimation = null;
                        m_droneAnimationState = DRONE_SLOT_ANIMATION_STATE_ENUM.CLOSE;
                        // Sampling the clip at time zero puts the slot back into its first-frame
                        // pose.
                        ResetAnimationClipByName(m_droneSlotAnimation, DroneSlotAnimationClipName);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Advances each movement by the frame time according to its type. Finished movements are
    /// released at once but collected in a separate set and removed after the loop, because a
    /// HashSet cannot be modified while it is being enumerated.
    /// </summary>
    private void UpdatePerkState()
    {
        float deltatime = Time.deltaTime;

        HashSet<PerkMovement> destroyPerkThisFrame = new HashSet<PerkMovement>();

        foreach (PerkMovement movement in m_perkMovementSet)
        {
            movement.m_currentTime += deltatime;
            switch (movement.m_perkType)
            {
                // drone
                case HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH:
                    {
                        // A drone flies in two legs: 0.5 s toward DroneFirstPointMoveTransform,
                        // then 0.5 s from that point to the target, so it arrives 1.0 s after
                        // spawning.
                        if (!movement.m_targetReshed)
                        {
                            if (movement.m_currentTime < movement.m_prepareMoveEndTime)
                            {
                                float progress = movement.m_currentTime / movement.m_prepareMoveEndTime;
                                // The lerp starts from the current position rather than the spawn
                                // point, so each frame closes that fraction of the remaining gap;
                                // at 0.25 s it covers half of what is left.
                                movement.m_GameObject.transform.position = Vector3.Lerp(movement.m_GameObject.transform.position,
                                                                                        DroneFirstPointMoveTransform.position,
                                                                                        progress);
                            }
                            else if (movement.m_currentTime < movement.m_flightToTargetEndTime)
                            {
                                float progress = (movement.m_currentTime - movement.m_prepareMoveEndTime) / (movement.m_flightToTargetEndTime - movement.m_prepareMoveEndTime);
                                movement.m_GameObject.transform.position = Vector3.Lerp(DroneFirstPointMoveTransform.position,
                                                                                        movement.m_targetPosition,
                                                                                        progress);
                            }
                            else
                            {
                                // On arrival the drone's clip plays and it snaps to the target. If
                                // the perk object is already destroyed the destroy countdown
                                // starts now; otherwise the class waits for the object's Destroyed
                                // event.
                                movement.m_targetReshed = true;
                                if (movement.m_animation != null)
                                {
                                    movement.m_animation.Play();
                                }
                                movement.m_GameObject.transform.position = movement.m_targetPosition;
                                if (movement.m_perkObject.IsDestroyed)
                                {
                                    movement.m_destroyReshed = true;
                                    movement.m_currentTime = 0.0f;
                                }
                                else
                                {
                                    movement.m_perkObject.Destroyed += ObjectDestroyedPerkHandler;
                                    m_onDestroyHelpDictionary.Add(movement.m_perkObject, movement);
                                }

                            }
                        }

                        // Once destroyed, the drone waits m_afterDestroyTime, then hides itself
                        // and spawns one explosion, then is released after 0.5 s more. With
                        // TimeToLiveAfterDestroy at 2000 the explosion appears at 2.0 s and the
                        // release happens at 2.5 s.
                        if (movement.m_destroyReshed)
                        {
                            if (movement.m_currentTime < movement.m_afterDestroyTime)
                            {

                            }
                            else if (movement.m_currentTime < movement.m_destroyExplosionEndTime)
                            {
                                if (!movement.m_explosionReshed)
                                {
                                    movement.m_explosionReshed = true;
                                    if (movement.m_GameObject != null)
                                    {
                                        movement.m_GameObject.SetActive(false);
                                    }
                                    InstantiateExplosion(movement);
                                }

                            }
                            else
                            {
                                destroyPerkThisFrame.Add(movement);
                                ReleasePerkMovement(movement);
                            }
                        }
                        break;
                    }
                // gun cannon
                case HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE:
                    // A shell waits CANNON_FIRE_ANIMATION_TIMELENGHT (0.8 s), then spawns and
                    // plays its sound once. Each later frame the parabolic algorithm gives its
                    // position and rotation from the impact time and the target.
                    if (!movement.m_destroyReshed)
                    {
                        if (movement.m_currentTime < movement.m_prepareMoveEndTime)
                        {
                        }
                        else
                        {
                            if (!movement.m_targetReshed)
                            {
                                movement.m_targetReshed = true;
                                CreateCannonBulletAndStartMove(movement);
                                Play3DSound(CANNON_FIRE_SOUND_NAME, CannonFireEffect);
                            }
                            // If the pool returned no object, the movement still runs its timing
                            // and is released on schedule without anything moving.
                            if (movement.m_GameObjectIsExist)
                            {


                                Transform bulletTransform = movement.m_GameObject.transform;
                                VectorQuaternionPair vectorQuaternionPair = movement.m_parabolicAlgoritm.Calculate(movement.m_at,
                                                                                                                   movement.m_targetPosition,
                                                                                                                    bulletTransform.position,
                                                                                                                    bulletTransform.rotation,
                                                                                                                    false,
                                                                                                                    Vector3.zero);

                                bulletTransform.rotation = vectorQuaternionPair.Quaternion;
                                bulletTransform.position = vectorQuaternionPair.Vector;
                            }

                            // Impact is judged on the server clock: the flight ends once
                            // serverTime passes m_at, whatever the local timer says.
                            if (MonoSingleton<SyncQueue>.get.serverTime > movement.m_at)
                            {
                                movement.m_destroyReshed = true;
                                movement.m_currentTime = 0.0f;
                            }
                        }
                    }
                    else
                    {
                        // After impact the shell no longer moves; it is released once the linger
                        // time passes, measured from the reset to zero above.
                        if (movement.m_currentTime > movement.m_destroyExplosionEndTime)
                        {
                            destroyPerkThisFrame.Add(movement);
                            ReleasePerkMovement(movement);
                        }
                    }

                    break;
                // gun rocket
                case HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH:
                    // Same path as the cannon, except that launches are staggered by
                    // m_prepareMoveEndTime and only flagged rockets play a sound.
                    if (!movement.m_destroyReshed)
                    {
                        if (movement.m_currentTime < movement.m_prepareMoveEndTime)
                        {

                        }
                        else
                        {
                            if (!movement.m_targetReshed)
                            {
                                movement.m_targetReshed = true;
                                CreateCannonBulletAndStartMove(movement);

                                if (movement.m_playSound)
                                {
                                    Play3DSound(ROCKET_LAUNCH_SOUND_NAME, CannonFireEffect);
                                }
                            }
                            if (movement.m_GameObjectIsExist)
                            {


                                Transform bulletTransform = movement.m_GameObject.transform;
                                VectorQuaternionPair vectorQuaternionPair = movement.m_parabolicAlgoritm.Calculate(movement.m_at,
                                                                                                                    movement.m_targetPosition,
                                                                                                                    bulletTransform.position,
                                                                                                                    bulletTransform.rotation,
                                                                                                                    false,
                                                                                                                    Vector3.zero);

                                bulletTransform.rotation = vectorQuaternionPair.Quaternion;
                                bulletTransform.position = vectorQuaternionPair.Vector;
                            }

                            if (MonoSingleton<SyncQueue>.get.serverTime > movement.m_at)
                            {
                                movement.m_destroyReshed = true;
                                movement.m_currentTime = 0.0f;
                            }
                        }

                    }
                    else
                    {
                        if (movement.m_currentTime > movement.m_destroyExplosionEndTime)
                        {
                            destroyPerkThisFrame.Add(movement);
                            ReleasePerkMovement(movement);
                        }
                    }

                    break;
            }

        }


        // Removal happens here, after the loop over the same set has finished.
        foreach (PerkMovement destroy in destroyPerkThisFrame)
        {
            m_perkMovementSet.Remove(destroy);
        }

    }

    /// <summary>
    /// Spawns the explosion at the drone's current position; nothing happens if there is no
    /// explosion code or no drone object. The explosion is stored so that ReleasePerkMovement can
    /// return it to the pool.
    /// </summary>
    private void InstantiateExplosion(PerkMovement in_movement)
    {
        if (in_movement.m_explosionCode != null && in_movement.m_GameObject != null)
        {
            Vector3 position = in_movement.m_GameObject.transform.position;

            in_movement.m_explosionGameObject = ObjectsPool.instance.request_obj_instance(
                in_movement.m_explosionCode,
                "1",
                position,
                Quaternion.identity,
                ObjectPrefabType.SelfDestroyEffect);

            Play3DSound(DRONE_SELF_DESTROY_EFFECT_SOUND_NAME, in_movement.m_GameObject.transform);
        }
    }

    /// <summary>
    /// Undoes what a movement holds: unsubscribes the destroy handler if one is registered, rewinds
    /// and returns the pooled object, and returns the explosion. It does not remove the movement
    /// from m_perkMovementSet; the callers do that.
    /// </summary>
    private void ReleasePerkMovement(PerkMovement in_movement)
    {
        if (in_movement.m_perkObject != null)
        {
            if (m_onDestroyHelpDictionary.ContainsKey(in_movement.m_perkObject))
            {
                m_onDestroyHelpDictionary.Remove(in_movement.m_perkObject);
                in_movement.m_perkObject.Destroyed -= ObjectDestroyedPerkHandler;
            }
        }

        if (in_movement.m_GameObject != null)
        {
            if (in_movement.m_animation != null)
            {
                in_movement.m_animation.Stop();
                // Sampling the clip's first frame lets the pooled object start from its initial
                // pose when reused.
                ResetAnimationClipByName(in_movement.m_animation, in_movement.m_animation.clip.name);
            }
            ObjectsPool.instance.disable_bullet(in_movement.m_GameObject, in_movement.m_code, false);
        }
        if (in_movement.m_explosionGameObject != null)
        {
            ObjectsPool.instance.disable_obj(in_movement.m_explosionGameObject, in_movement.m_explosionCode, "1", ObjectPrefabType.SelfDestroyEffect, false);
        }
    }

    /// <summary>
    /// Pool code is ClassId + 1000000, so a ClassId of 2100 would give 1002100. The drone spawns at
    /// DroneStartPointMoveTransform and is tracked only if the pool returned an object.
    /// </summary>
    private void StartDroneMove(PerkAnimationDesc in_desc)
    {
        PerkMovement movement = new PerkMovement();
        movement.m_perkType = HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH;
        movement.m_perkObject = in_desc.perkMapObject;
        movement.m_code = in_desc.perkMapObject.ClassId + 1000000;
        movement.m_explosionCode = DRONE_SELF_DESTROY_EFFECT_NAME;

        movement.m_prepareMoveEndTime = DRONE_DEPLOY_TIMELENGHT;
        movement.m_flightToTargetEndTime = movement.m_prepareMoveEndTime + DRONE_TARGET_MOVE_TIMELENGHT;
        // TimeToLiveAfterDestroy is read as milliseconds; if it is missing the explosion follows
        // the destroy event at once.
        movement.m_afterDestroyTime = 0.001f * (int)DictionaryUtils.GetValueOrDefault(in_desc.perkMapObject.Properties, "TimeToLiveAfterDestroy", 0);
        movement.m_destroyExplosionEndTime = movement.m_afterDestroyTime + DRONE_EXPLOSION_TIMELENGHT;
        movement.m_GameObject = ObjectsPool.instance.request_bullet_instance(movement.m_code, "1", DroneStartPointMoveTransform.position, Quaternion.identity);

        if (movement.m_GameObject != null)
        {
            movement.m_GameObjectIsExist = true;
            movement.m_animation = movement.m_GameObject.animation;
            m_perkMovementSet.Add(movement);
        }
        // The target is set after the movement joins the set, but before any Update can read it.
        movement.m_targetPosition = in_desc.deployPosition.ToVector3_XZ();
        movement.m_targetPosition.y = DRONE_HEIGHT_POS;
    }

    /// <summary>
    /// Creates nothing if the perk has no NextAction. The impact time is NextAction.At plus
    /// AttackSpeed, in server-time units. The shell object itself is created later, 0.8 s into the
    /// movement.
    /// </summary>
    private void StartCannonFireBulletMove(PerkAnimationDesc in_desc)
    {
        if (in_desc.perkMapObject.NextAction == null)
        {
            return;
        }

        PerkMovement movement = new PerkMovement();
        m_perkMovementSet.Add(movement);
        movement.m_perkType = HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE;
        movement.m_code = CANNON_FIRE_BULLET_CODE;
        movement.m_prepareMoveEndTime = CANNON_FIRE_ANIMATION_TIMELENGHT;
        movement.m_destroyExplosionEndTime = 0.5f;
        Perk perk = in_desc.perkMapObject as Perk;
        movement.m_at = in_desc.perkMapObject.NextAction.At + perk.AttackSpeed;
        movement.m_targetPosition = in_desc.deployPosition.ToVector3_XZ();

        movement.m_startTransform = CannonFireEffect;
    }

    /// <summary>
    /// The object appears at CannonFireEffect, but the parabolic path starts from m_startTransform,
    /// which is a rocket launch point for rockets. Each movement gets its own freshly reset
    /// algorithm.
    /// </summary>
    private void CreateCannonBulletAndStartMove(PerkMovement in_movement)
    {

        in_movement.m_GameObject = ObjectsPool.instance.request_bullet_instance(in_movement.m_code, "1", CannonFireEffect.position, Quaternion.identity);        
        if (in_movement.m_GameObject != null)
        {
            in_movement.m_animation = in_movement.m_GameObject.animation;
            in_movement.m_GameObjectIsExist = true;
        }
        in_movement.m_parabolicAlgoritm = new ParabolicMovementAlgorithmNew();
        in_movement.m_parabolicAlgoritm.Reset();
        in_movement.m_parabolicAlgoritm.m_startPos = in_movement.m_startTransform.position;
    }

    /// <summary>
    /// Creates one movement per TimePairCoords entry, each with its own impact time and coordinate.
    /// Launches come at 0, 0.15, 0.30 s and so on, alternating between right and left. With four
    /// entries, rockets fire right, left, right, left, and only the first and third play a sound.
    /// </summary>
    private void StartRocketChargeMove(PerkAnimationDesc in_desc)
    {
        if (in_desc.perkMapObject.NextAction == null)
        {
            return;
        }

        AirStrikePerk perk = in_desc.perkMapObject as AirStrikePerk;


        float prepareMoveEndTime = 0.0f;
        bool reshedStart = true;
        foreach (var idPair in perk.TimePairCoords)
        {
            PerkMovement movement = new PerkMovement();
            m_perkMovementSet.Add(movement);
            movement.m_perkType = HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH;
            movement.m_code = ROCKET_BULLET_CODE;
            movement.m_prepareMoveEndTime = prepareMoveEndTime;
            // Rockets linger 1.0 s after impact before release, against 0.5 s for cannon shells.
            movement.m_destroyExplosionEndTime = 1.0f;
            movement.m_at = idPair.At;
            movement.m_targetPosition = idPair.Coord.ToVector3_XZ(); 
            movement.m_startTransform = reshedStart ? RocketFireRight : RocketFireLeft;
            movement.m_playSound = reshedStart;
            
            prepareMoveEndTime += 0.15f;

            reshedStart = !reshedStart;
        }


    }

    /// <summary>
    /// Raised by a perk object's Destroyed event; only drones that have reached their target are
    /// subscribed, and this starts their after-destroy countdown from zero.
    /// </summary>
    private void ObjectDestroyedPerkHandler(MapObject in_perkObj, long value)
    {
        if (m_onDestroyHelpDictionary.ContainsKey(in_perkObj))
        {
            PerkMovement movement = m_onDestroyHelpDictionary[in_perkObj];
            movement.m_destroyReshed = true;
            movement.m_currentTime = 0.0f;
        }
    }
    /// <summary>
    /// Resolves the slot Animation from RootAnimation on first use and reads the slot clip length
    /// through the indexer; while the component is missing it tries again on every call.
    /// </summary>
    private void TryInitAnimationData()
    {
        if (m_droneSlotAnimation == null)
        {
            m_droneSlotAnimation = RootAnimation.animation;
            if (m_droneSlotAnimation != null)
            {
                m_droneAnimationLenght = m_droneSlotAnimation[DroneSlotAnimationClipName].length;
            }
        }
    }

    /// <summary>
    /// Poses the object at the clip's first frame without playing the clip; a missing Animation or
    /// clip is skipped.
    /// </summary>
    private void ResetAnimationClipByName(Animation in_animation, string in_clipName)
    {
        if (in_animation != null)
        {
            AnimationClip clip = in_animation.GetClip(in_clipName);
            if (clip != null)
            {
                in_animation.gameObject.SampleAnimation(clip, 0.0f);
            }
        }
    }

    /// <summary>
    /// The horizontal part gets a yaw-only look rotation; the vertical part gets a pitch read from
    /// the curve by distance. If the curve gave 30 for a distance of 40, the vertical target would
    /// be 30 degrees about Vector3.left.
    /// </summary>
    private void FindTargetRotation()
    {
        m_startGunHorizontalRotation = HorizontalGunTransform.transform.rotation;
        m_targetGunHorizontalRotation = GetTargetRotation(HorizontalGunTransform, m_currentActiveGunAnimation.deployPosition);

        m_startGunVerticalRotation = VerticalGunTransform.transform.localRotation;
        Vector3 targetPosition = m_currentActiveGunAnimation.deployPosition.ToVector3_XZ();
        Vector3 dirToTarget = targetPosition - HorizontalGunTransform.position;
        float distToTarget = dirToTarget.magnitude;

        float targetAngle = DistanceGunAngleXYFunc.Evaluate(distToTarget);
        m_targetGunVerticalRotation = Quaternion.AngleAxis(targetAngle, Vector3.left);
    }

    /// <summary>
    /// Zeroing Y before normalizing keeps the look rotation level, so this part only turns around
    /// the vertical axis.
    /// </summary>
    private static Quaternion GetTargetRotation(Transform in_transform, Int2 in_position)
    {
        Quaternion result = in_transform.rotation;
        Vector3 targetPosition = in_position.ToVector3_XZ();
        Vector3 dirToTarget = targetPosition - in_transform.position;
        dirToTarget.y = 0.0f;
        dirToTarget.Normalize();

        result.SetLookRotation(dirToTarget, Vector3.up);
        return result;
    }

    /// <summary>
    /// Turns on the effect root for the given perk type; StopEffect turns it off again.
    /// </summary>
    private void StartEffect(HYPERION_ANNIMATUIN_TYPE_ENUM in_animationType)
    {
        switch (in_animationType)
        {
            case HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE:
                CannonFireEffect.gameObject.SetActive(true);

                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH:
                RocketFireEffect.gameObject.SetActive(true);

                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH:
                DroneSlotEffect.gameObject.SetActive(true);

                break;
        }

    }
    /// <summary>
    /// Resets every BasicEffectSetter under the effect root, including inactive ones, and then
    /// deactivates the root.
    /// </summary>
    private void StopEffect(HYPERION_ANNIMATUIN_TYPE_ENUM in_animationType)
    {
        switch (in_animationType)
        {
            case HYPERION_ANNIMATUIN_TYPE_ENUM.CANNON_FIRE:
                DisableBasicEffectsForTransformHelper(CannonFireEffect);
                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.ROCKET_LAUNCH:
                DisableBasicEffectsForTransformHelper(RocketFireEffect);
                break;
            case HYPERION_ANNIMATUIN_TYPE_ENUM.DRONE_LAUNCH:
                DisableBasicEffectsForTransformHelper(DroneSlotEffect);
                break;
        }
    }

    private static void DisableBasicEffectsForTransformHelper(Transform in_rootObj)
    {
        if (in_rootObj == null)
        {
            return;
        }
        BasicEffectSetter[] effectSetters = in_rootObj.gameObject.GetComponentsInChildren<BasicEffectSetter>(true);
        if (effectSetters != null)
        {
            for (int i = 0; i < effectSetters.Length; i++)
            {
                effectSetters[i].OnReturnToPool();
            }
        }
        in_rootObj.gameObject.SetActive(false);
    }
    

    /// <summary>
    /// Plays nothing when sounds are disabled or no transform is given.
    /// </summary>
    private static void Play3DSound(string in_soundName, Transform in_objectTransform)
    {
        if (!MasterAudioConstants.SoundsEnabled())
        {
            return;
        }

        if (in_objectTransform != null)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(in_soundName, in_objectTransform);
        }
    }

    /// <summary>
    /// Puts the model in its wait pose, then sets both the root animation and its parent's
    /// animation to loop and play.
    /// </summary>
    public void PrepareHyperionForBlurScreenFormAnimation()
    {
        SetHyperionToWaitState();
        Animation rootAnimation = RootAnimation.animation;
        FormUtility.SetLoopAnimationAndPlay(ref rootAnimation, true);
        Animation parentAnimation = RootAnimation.transform.parent.gameObject.animation;
        FormUtility.SetLoopAnimationAndPlay(ref parentAnimation, true);
    }

    public enum GUN_ANNIMATUIN_STATE_ENUM { IDLE, TARGETING, FIRE }
    public enum HYPERION_ANNIMATUIN_TYPE_ENUM { CANNON_FIRE, ROCKET_LAUNCH, DRONE_LAUNCH }
    public enum DRONE_SLOT_ANIMATION_STATE_ENUM { CLOSE, OPENING, OPEN, CLOSING }

    /// <summary>
    /// One perk request, queued for the gun or the drone slot.
    /// </summary>
    private class PerkAnimationDesc
    {
        public MapObject perkMapObject;
     
        public Int2 deployPosition;

        public HYPERION_ANNIMATUIN_TYPE_ENUM type;

        /// <summary>
        /// Fire-phase length in seconds; set only for gun perks.
        /// </summary>
        public float activateTimeWithoutTargeting;


        public PerkAnimationDesc(MapObject in_perkMapObject,
                                    Int2 in_deployPosition,
                                    HYPERION_ANNIMATUIN_TYPE_ENUM in_type)
        {
            perkMapObject = in_perkMapObject;
            deployPosition = in_deployPosition;
            type = in_type;
        }
    }
    /// <summary>
    /// Timeline of one shell, rocket or drone; m_currentTime goes back to zero when the destroy
    /// phase begins, so later thresholds are measured from that moment.
    /// </summary>
    private class PerkMovement
    {
        public MapObject m_perkObject;
        public HYPERION_ANNIMATUIN_TYPE_ENUM m_perkType;
        public float m_currentTime;
        public float m_prepareMoveEndTime;
        public float m_flightToTargetEndTime;
        public bool m_targetReshed;
        public bool m_destroyReshed;
        public float m_afterDestroyTime;
        public bool m_explosionReshed;
        public float m_destroyExplosionEndTime;
        public Vector3 m_targetPosition;
        public GameObject m_GameObject;
        public bool m_GameObjectIsExist;
        public Animation m_animation;
        public string m_explosionCode;
        public GameObject m_explosionGameObject;
        public ParabolicMovementAlgorithmNew m_parabolicAlgoritm;
        /// <summary>
        /// Impact time in server-time units, compared with SyncQueue serverTime.
        /// </summary>
        public long m_at;
        public int m_code = -1;
        public Transform m_startTransform;
        public bool m_playSound;
    }
}
