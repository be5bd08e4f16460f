/*
 * Lets the player grab a built piece with a hotkey, carry it in front of the camera, and drop it
 * so it falls back to the ground. The plugin's Update raycasts from the camera and, if the piece
 * passes the hammer, distance, name and category checks, attaches MovePieceObject to it. Releasing
 * the key swaps that for FallPieceObject, which lowers the piece frame by frame until it lands and
 * then removes itself. Only one piece is held at a time, tracked by the shared static isHolding
 * and holdingObject. While any of the mod's components sits on a piece, a Harmony prefix makes
 * WearNTear.CanBeRemoved report false.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace PieceMove
{
    [BepInPlugin("PieceMove.Mod", "PieceMove", "4.0.0")]

    
        public class PieceMove : BaseUnityPlugin
        {
       
        /// <summary>
        /// Distance in front of the camera at which a held piece is kept; each pickup sets it to
        /// 3.4 and MovePieceObject reads it every step.
        /// </summary>
        public static float moveDistance = 0;
        /// <summary>
        /// Copied from Catch_Distance once in Awake, so later config edits do not change it until
        /// the plugin loads again.
        /// </summary>
        private static float moveMaxDistance;
        private static bool isHolding = false;
        private static GameObject holdingObject;
        /// <summary>
        /// Pickup raycasts only hit colliders on these three named layers.
        /// </summary>
        private static int Script_Layermask = LayerMask.GetMask(new string[] { "Default", "piece", "piece_nonsolid"});
        /// <summary>
        /// Filled once in Awake from the Allowed_Categories setting; an empty list blocks every
        /// pickup.
        /// </summary>
        private static List<Piece.PieceCategory> Allowed_Categories = new List<Piece.PieceCategory> { };

        private static BepInEx.Configuration.ConfigEntry<bool> Mod_Enabled;
        private static BepInEx.Configuration.ConfigEntry<float> Catch_Distance;
        public static BepInEx.Configuration.ConfigEntry<int> Move_Speed;
        private static BepInEx.Configuration.ConfigEntry<string> Mod_Hotkey;
        private static BepInEx.Configuration.ConfigEntry<bool> Need_Hammer;
        private static BepInEx.Configuration.ConfigEntry<string> Allowed_Categories_Option;
        public static BepInEx.Configuration.ConfigEntry<bool> Disable_Special_Effect; 

        private void Awake()
        {
          
            Mod_Enabled = Config.Bind<Boolean>("General", "Mod_Enable", true);
            Catch_Distance = Config.Bind<float>("General", "Catch_Distance", 10, "Max distance to object for hold");
            Move_Speed = Config.Bind<int>("General", "Move_Speed", 1, "Object move speed multiplier");
            Mod_Hotkey = Config.Bind<string>("General", "Mod_Hotkey", "V", "Mod hotkey to hold object");
            Need_Hammer = Config.Bind<bool>("General", "Is_Hammer_Needed", true, "Enable/disable using ONLY hammer for moving objects");
            Allowed_Categories_Option = Config.Bind<String>("General", "Allowed_Categories", "Misc , Crafting , Building , Furniture", "You can delete categories you dont want to move");
            Disable_Special_Effect = Config.Bind<bool>("General", "Disable_SpecialEffect", false , "Disable / Enable VFX on object fall");

            // Splitting on commas and matching with Contains makes spaces and letter case in the
            // setting irrelevant. For example, "Misc , Building" yields Misc and Building, and
            // unknown words add nothing.
            foreach (string Option in Allowed_Categories_Option.Value.Split(',')) 
            {
                if (Option.ToLower().Contains("misc")) Allowed_Categories.Add(Piece.PieceCategory.Misc);
                if (Option.ToLower().Contains("crafting")) Allowed_Categories.Add(Piece.PieceCategory.Crafting);
                if (Option.ToLower().Contains("furniture")) Allowed_Categories.Add(Piece.PieceCategory.Furniture);
                if (Option.ToLower().Contains("building")) Allowed_Categories.Add(Piece.PieceCategory.Building);
            }
            
            // Copied once at load, so the pickup range stays at the value read here; with the
            // default 10, a hit point more than 10 m from the player is ignored.
            moveMaxDistance = Catch_Distance.Value;
            if (Mod_Enabled.Value) 
            {
                // Patches are applied only when the mod is enabled, and Update does nothing when it is not.
                Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly());
            }
        }


        // Pick up and drop objects with the hotkey
        private void Update()
        {
            // Mod_Enabled is checked on every frame, and there is no local player until one has
            // spawned.
            var player = Player.m_localPlayer;
            if (player && Mod_Enabled.Value)
            {
                var rightItem = player.GetRightItem();
                // With a hammer required, a pickup starts only on the key's press frame, when
                // nothing is held, and when the right-hand item's shared name contains
                // "item_hammer".
                var Start_Holding = Input.GetKeyDown(Mod_Hotkey.Value.ToLower()) && !isHolding && rightItem != null && rightItem.m_shared.m_name.ToLower().Contains("item_hammer");
                // Without the hammer requirement, the right-hand item is ignored and only the key
                // press and the holding flag count.
                if (!Need_Hammer.Value) Start_Holding = Input.GetKeyDown(Mod_Hotkey.Value.ToLower()) && !isHolding;
                
                // Pick up object pressing button + hammer
                if (Start_Holding)
                {
                    // The ray has unlimited length, so the range limit is applied afterwards as
                    // the distance from the hit point to the player, not to the camera.
                    Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out var raycastHit, Mathf.Infinity, Script_Layermask);
                    if (raycastHit.collider && raycastHit.collider.gameObject.GetComponentInParent<Piece>() && Vector3.Distance(raycastHit.point, player.transform.position) <= moveMaxDistance)
                    {
                        // Pieces whose names contain "ship", "karve" or "raft" are never grabbed.
                        if (raycastHit.collider.gameObject.GetComponentInParent<Piece>().name.ToLower().Contains("ship") || raycastHit.collider.gameObject.GetComponentInParent<Piece>().name.ToLower().Contains("karve") || raycastHit.collider.gameObject.GetComponentInParent<Piece>().name.ToLower().Contains("raft")) return;
                        bool Catch_Blocked = true;

                        foreach (Piece.PieceCategory Category in Allowed_Categories) 
                        {
                            // A piece is allowed when its category matches any entry in
                            // Allowed_Categories.
                            if (raycastHit.collider.gameObject.GetComponentInParent<Piece>().m_category == Category) 
                            {
                                Catch_Blocked = false;
                            }
                        }
                        if (Catch_Blocked) return;

                        // This is the collider's own object, which may be a child of the Piece;
                        // MovePieceObject resolves the parent Piece in Setup.
                        holdingObject = raycastHit.collider.gameObject;
                        var fallscript = holdingObject.GetComponent<FallPieceObject>();
                        // A piece caught mid-fall loses its fall controller first, so falling and
                        // carrying do not both move it in the same frame.
                        if (fallscript) Destroy(fallscript);
                        isHolding = true;
                        // Every pickup restarts the carry distance at 3.4 m.
                        moveDistance = 3.4f;

                        raycastHit.collider.gameObject.AddComponent<MovePieceObject>().Setup(raycastHit.collider.gameObject, player);
                        ((ZSyncAnimation)typeof(Player).GetField("m_zanim", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Player.m_localPlayer)).SetTrigger("interact");
                    }
                }
                
                // Drop object to ground
                bool Stop_Holding = Input.GetKeyUp(Mod_Hotkey.Value.ToLower()) && isHolding || isHolding && (rightItem == null || !rightItem.m_shared.m_name.ToLower().Contains("item_hammer"));
                // Without the hammer requirement, only releasing the key drops the piece. With it,
                // putting away or swapping the hammer also drops it.
                if (!Need_Hammer.Value) Stop_Holding = Input.GetKeyUp(Mod_Hotkey.Value.ToLower()) && isHolding;

                if (Stop_Holding)
                {
                    // Clearing the flag first allows a new pickup on a later key press.
                    isHolding = false;
                    Destroy(holdingObject.GetComponent<MovePieceObject>());
                    // Adding FallPieceObject runs its Awake at once, which picks the landing
                    // height padding from the piece's name.
                    holdingObject.AddComponent<FallPieceObject>();
                    
                }
            }
        }

        // MISC OBJECTS
        private List<GameObject> GetAllObjectsOnlyInScene()
        {
            // Resources.FindObjectsOfTypeAll also returns objects that are not in the scene. The
            // hideFlags filter drops those marked NotEditable or HideAndDontSave and keeps the
            // rest.
            List<GameObject> objectsInScene = new List<GameObject>();

            foreach (GameObject go in Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[])
            {
                // Only these two exact flag values are excluded; objects carrying other
                // combinations of flags pass the filter.
                if (go.hideFlags != HideFlags.NotEditable && !(go.hideFlags == HideFlags.HideAndDontSave))
                    objectsInScene.Add(go);
            }

            return objectsInScene;
        }


        // Remove all mod components on unload
        private void OnDestroy()
        {
            // When the plugin is destroyed, every kept object is checked for the three mod
            // components. Each one found is destroyed, so no piece keeps moving, falling or
            // following another piece without the plugin.
            List<GameObject> Scene_Objects = GetAllObjectsOnlyInScene();
            if (Scene_Objects.Count > 0)
            {
                foreach (GameObject P in Scene_Objects)
                {
                    if (P.GetComponent<FallPieceObject>())
                    {
                      Destroy(P.GetComponent<FallPieceObject>());
                    }
                    if (P.GetComponent<MovePieceObject>())
                    {
                        Destroy(P.GetComponent<MovePieceObject>());
                    }
                    if (P.GetComponent<BindObjectToAnother>())
                    {
                        Destroy(P.GetComponent<BindObjectToAnother>());
                    }
                }
            }
        }

        public static List<Piece> bindPiece;




        // REMOVAL PROTECTION
        [HarmonyPatch(typeof(WearNTear), "CanBeRemoved")]
            public static class CanbeRemoved_Patch
            {
            /// <summary>
            /// Harmony prefix: it logs every check, then returns false with __result set to false
            /// for any piece that has a mod component on itself or a child. This skips the original
            /// method, so held, falling or bound pieces report that they cannot be removed.
            /// Otherwise it returns true and the game decides.
            /// </summary>
            private static bool Prefix(WearNTear __instance, ref bool __result)
            {
                MonoBehaviour.print($"Destroyed {__instance.name}");

                var fallController = __instance.gameObject.GetComponentInChildren<FallPieceObject>();
                var moveController = __instance.gameObject.GetComponentInChildren<MovePieceObject>();
                var bindController = __instance.gameObject.GetComponentInChildren<BindObjectToAnother>();
                if (fallController || moveController || bindController)
                {
                    __result = false;
                    return false;
                }
                return true;
            }

        }
    }


    // Directly move/rotate controller
    public class MovePieceObject : MonoBehaviour
    {



        /// <summary>
        /// The player the held piece follows, set in Setup.
        /// </summary>
        private Player p;
        private Piece obj;

        /// <summary>
        /// Setup must be called right after AddComponent, because Update dereferences both fields.
        /// </summary>
        public void Setup(GameObject newobj, Player pl)
        {
            p = pl;
            obj = newobj.GetComponentInParent<Piece>();
        }

        /// <summary>
        /// The loop runs Move_Speed times per frame, and each pass moves the piece at most 0.05 m.
        /// With Move_Speed 1, a target 1 m away takes 20 frames to reach; with Move_Speed 4, it
        /// takes 5. A value of 0 or less freezes the piece.
        /// </summary>
        private void Update()
        {
            for (int i = 0; i < PieceMove.Move_Speed.Value; i++)
            {
                // The target point is 3.4 m (moveDistance) along the camera's forward direction
                // from the player's feet, raised 2 m and shifted 0.3 m to the camera's right.
                Vector3 newPosition = p.transform.position + GameCamera.instance.transform.forward * PieceMove.moveDistance + Vector3.up * 2f + GameCamera.instance.transform.right * 0.3f; // getting new position
                Vector3 OldPosition = obj.transform.position;
                // Within 0.05 m the piece snaps exactly onto the target, so it does not creep
                // forever.
                Vector3 final = Vector3.Distance(OldPosition, newPosition) > 0.05f ? Vector3.MoveTowards(OldPosition, newPosition, 0.05f) : newPosition; // smoothing it out

                // The height is clamped to the terrain at the new x/z, so a carried piece can be
                // dragged along the ground but never pushed into it.
                if (final.y < ZoneSystem.instance.GetGroundHeight(final)) // dont go below ground
                {
                    final.y = ZoneSystem.instance.GetGroundHeight(final);
                }

                obj.transform.position = final;
                obj.gameObject.transform.position = final;
                obj.gameObject.GetComponent<ZNetView>().transform.position = final;
                // The piece's WearNTear support is set to 100 on every pass while it is carried.
                obj.GetComponentInParent<WearNTear>().m_support = 100;

                var axis = Input.GetAxis("Mouse ScrollWheel");
                // The scroll wheel turns the piece by axis × 40 degrees per pass, for example 4°
                // for an axis of 0.1, so Move_Speed also multiplies the turn rate. Pitch and roll
                // are reset to zero, and only the yaw is kept.
                obj.transform.rotation = Quaternion.Euler(0f, obj.transform.rotation.eulerAngles.y + (axis * 40), 0f);

            }
        }
    }

    // Iteration-based fall controller
    public class FallPieceObject : MonoBehaviour
    {

        /// <summary>
        /// Names containing "pillar" are padded by 0.5 m when they land.
        /// </summary>
        private static List<string> pillarNames = new List<string>() { "pillar" }; // objects that get extra height padding
        /// <summary>
        /// Names containing any of these words are padded by 1 m, unless they also contain "cross",
        /// "wall", "roof_top" or "corner".
        /// </summary>
        private static List<string> paddedNames = new List<string>() { "pole", "beam", "gate", "roof" , "door" , "grate" }; // objects that get extra height padding

        private float x;
        private float y;
        private float z;
        private float fallSpeed;
        /// <summary>
        /// Counts Update calls; the fall waits for this counter, not for time.
        /// </summary>
        private float delayedAction;
        /// <summary>
        /// Extra height added above the ground and the collider half-height when the piece lands.
        /// </summary>
        private float addHeight;

        private void Awake()
        {
            fallSpeed = 2;
            delayedAction = 0f;
            addHeight = 0;
            Piece p = gameObject.GetComponentInParent<Piece>();

              

            // The checks run in order, and the first match wins. A name containing
            // "wood_pole_log_4" gets 2 m even though it also contains "pole". A "stake" name gets
            // −1.5 m, which sinks it into the ground.
            if (p.name.ToLower().Contains("wood_pole_log_4")) // if its pole log - raise by 2 meters
            {
                addHeight = 2;
            }
            else if (p.name.ToLower().Contains("stake")) // if its a stake - move 1.5m down
                {
                addHeight = -1.5f;
            }
            else
            {
                foreach (string b in pillarNames) // pillars (roof support)
                {
                    if (p.name.ToLower().Contains(b))
                    {
                        addHeight = 0.5f;
                        // Returning here stops a pillar from also matching the padded list.
                        return;
                    }
                }
                foreach (string b in paddedNames) // poles, beams, gates, roofs, doors
                {
                    // For example, a name containing "beam" gets 1 m, while one containing both
                    // "roof" and "corner" matches nothing and keeps 0.
                    if (p.name.ToLower().Contains(b) && !p.name.ToLower().Contains("cross") && !p.name.ToLower().Contains("wall") && !p.name.ToLower().Contains("roof_top") && !p.name.ToLower().Contains("corner")) 
                    {
                        addHeight = 1;
                        return;
                    }
                }
            }
        }

        private void Update()
        {
            delayedAction++;
            // The position is sampled only on the tenth call, so x and z stay fixed for the whole
            // fall and only y changes.
            if (delayedAction == 10f) // wait 10 Updates before actually doing anything such as fall to make sure its not a bug
            {
                Piece p = gameObject.GetComponentInParent<Piece>();
                x = p.transform.position.x;
                y = p.transform.position.y;
                z = p.transform.position.z;
            }
            if (delayedAction > 10f)
            {
                // The speed grows by 0.2 per frame and the drop per frame is fallSpeed/100. The
                // first falling frame drops 0.022 m and the next 0.024 m, so the piece speeds up
                // while it falls.
                fallSpeed += 0.2f; // acceleration over time
                Piece q = gameObject.GetComponentInParent<Piece>();
                // With the piece inactive, the floor search cannot return the piece's own top
                // surface.
                q.gameObject.SetActive(false); // deactivate the piece so the floor search ignores it

                ZoneSystem.instance.FindFloor(new Vector3(x, y, z), out float destinationHeight); // gets ground level

                q.gameObject.SetActive(true); // reactivate the object so it stays in place 100%

                q.transform.position = new Vector3(x, y - fallSpeed / 100, z); // slowly decrease height of object - Transform
                q.gameObject.transform.position = new Vector3(x, y - fallSpeed / 100, z); // slowly decrease height of object - GameObject
                q.gameObject.GetComponent<ZNetView>().transform.position = new Vector3(x, y - fallSpeed / 100, z); // slowly decrease height of object - ZNetView
                y = q.transform.position.y;

                float colliderRealHeight = 0;

                // Only colliders on the Piece's own object count, not those on its children. With
                // none found, the height offset is 0.
                var cols = q.GetComponents(typeof(Collider));
                foreach (Collider obj in cols)
                {
                    var exty = obj.bounds.extents.y;
                    // extents.y is half the bounds height. Keeping the largest one lifts the
                    // piece's centre by half its tallest collider above the floor.
                    colliderRealHeight = exty > colliderRealHeight ? exty : colliderRealHeight;
                }
                
                // Landing occurs once y drops to floor + half-height + padding. For example, with
                // the floor at 30, a half-height of 0.5 and padding of 1, the piece lands at y ≤
                // 31.5 and is set to exactly 31.5.
                if (y <= destinationHeight + colliderRealHeight + addHeight) // y piece <= ground height -> create new pos and return object to ground - placement not controlled by game itself.
                {
                    float newY = ZoneSystem.instance.GetGroundHeight(new Vector3(x, y, z)); // get homegrown ray height just in case
                    // The higher of the FindFloor and GetGroundHeight results is used, so the
                    // piece never lands below the terrain.
                    if (newY >= destinationHeight)
                    {
                        destinationHeight = newY; // height update
                    }

                    q.transform.position = new Vector3(x, destinationHeight + colliderRealHeight + addHeight, z);
                    q.gameObject.transform.position = new Vector3(x, destinationHeight + colliderRealHeight + addHeight, z);
                    q.gameObject.GetComponent<ZNetView>().transform.position = new Vector3(x, destinationHeight + colliderRealHeight + addHeight, z);
                    // Writing position and rotation into the ZDO records the landing point in the
                    // piece's networked state, not only in its local transform.
                    q.gameObject.GetComponent<ZNetView>().m_zdo.SetPosition(new Vector3(x, destinationHeight + colliderRealHeight + addHeight, z));
                    q.gameObject.GetComponent<ZNetView>().m_zdo.SetRotation(q.transform.rotation);
                    q.gameObject.GetComponentInParent<WearNTear>().transform.position = new Vector3(x, destinationHeight + colliderRealHeight + addHeight, z);
                    q.GetComponentInParent<WearNTear>().m_support = 100;

                    if (!PieceMove.Disable_Special_Effect.Value) 
                    {
                        // spawn effect and destroy rock particles in it
                        GameObject Visual_Effect = UnityEngine.Object.Instantiate<GameObject>(ZNetScene.instance.GetPrefab("fx_dragon_land"), new Vector3(x, destinationHeight, z), Quaternion.identity);
                        List<ParticleSystem> All_Particles = new List<ParticleSystem>();

                        foreach (ParticleSystem particleSystem in Visual_Effect.GetComponentsInChildren<ParticleSystem>())
                        {
                            string particleName = particleSystem.name.ToLower();
                            if ((particleName.Contains("poff_ring") || particleName.Contains("pebbles")) && !All_Particles.Contains(particleSystem)) All_Particles.Add(particleSystem);
                            // Rock particle systems are destroyed, and ring and pebble systems are
                            // collected once each to be shrunk below.
                            if (particleName.Contains("rocks")) UnityEngine.Object.Destroy(particleSystem);
                        }

                        foreach (ParticleSystem particle in All_Particles)
                        {
                            particle.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                        }
                    }
                    // Removing the controller ends the fall and also lifts the removal block from
                    // CanbeRemoved_Patch for this piece.
                    Destroy(GetComponent<FallPieceObject>()); // remove the fall controller once landed
                }
            }
        }
    }

    //MISC
    public class BindObjectToAnother : MonoBehaviour
    {
        /// <summary>
        /// The piece whose movement is followed.
        /// </summary>
        private Piece main;
        private Piece bindObject;
        /// <summary>
        /// A world-space unit direction from main to bindObject, captured once in Setup.
        /// </summary>
        private Vector3 angle;
        private float distance;



        /// <summary>
        /// Setup records the offset at the moment of binding; Update later restores that same
        /// offset every frame.
        /// </summary>
        public void Setup(GameObject obj1, GameObject obj2)
        {
            main = obj1.GetComponentInParent<Piece>();
            bindObject = obj2.GetComponentInParent<Piece>();
            angle = (bindObject.transform.position - main.transform.position).normalized;
            distance = Vector3.Distance(main.transform.position, bindObject.transform.position);
        }
        private void Update()
        {
            // MoveTowards toward a point 1000 m along the stored direction, limited to the stored
            // distance, places bindObject at main + angle × distance. For example, if it started 2
            // m east of main, it stays 2 m east. The offset does not turn when main rotates.
            var point = main.transform.position + angle * 1000;
            bindObject.transform.position = Vector3.MoveTowards(main.transform.position, point, distance);
            bindObject.GetComponentInParent<WearNTear>().m_support = 100;

            var axis = Input.GetAxis("Mouse ScrollWheel");
            // Scrolling turns the bound piece by axis × 40 degrees each frame, about its own yaw
            // only.
            bindObject.transform.rotation = Quaternion.Euler(0f, bindObject.transform.rotation.eulerAngles.y + (axis * 40), 0f);

        }
    }
}
