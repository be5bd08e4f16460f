// Stand-in for the game's own classes that PieceMove calls: flat ground at a height the host
// sets, prefabs the host registers, and the player, camera and piece components.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public ItemDrop.ItemData m_rightItem;
    private ZSyncAnimation m_zanim;

    private void Awake()
    {
        m_localPlayer = this;
        m_zanim = gameObject.AddComponent<ZSyncAnimation>();
    }

    public ItemDrop.ItemData GetRightItem() => m_rightItem;
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class ZSyncAnimation : MonoBehaviour
{
    public string lastTrigger;

    public void SetTrigger(string name) => lastTrigger = name;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, Building, Furniture }

    public PieceCategory m_category;
}

public class WearNTear : MonoBehaviour
{
    public float m_support;

    // The game asks this before it removes a piece.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanBeRemoved() => true;
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo = new ZDO();
}

public class ZDO
{
    public Vector3 position;
    public Quaternion rotation;

    public void SetPosition(Vector3 pos) => position = pos;
    public void SetRotation(Quaternion rot) => rotation = rot;
}

public class ZoneSystem
{
    public static ZoneSystem instance = new ZoneSystem();
    public float groundHeight;

    public float GetGroundHeight(Vector3 p) => groundHeight;

    // The highest surface under p: a collider below it, else the ground.
    public bool FindFloor(Vector3 p, out float height)
    {
        height = Physics.Raycast(p, new Vector3(0, -1, 0), out RaycastHit hit, Mathf.Infinity, -1) ? hit.point.y : groundHeight;
        return true;
    }
}

public class ZNetScene
{
    public static ZNetScene instance = new ZNetScene();
    public List<GameObject> prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => prefabs.Find(p => p.name == name);
}
