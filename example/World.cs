using System;
using System.Linq;
using PieceMove;
using UnityEngine;

// The host's part: the small world that the game would hold, and the plug-in loaded into it as
// BepInEx would load it.
public static class World
{
    public static Player player;
    public static GameObject camera;

    // Ground at height 0, the effect prefab, the camera, and the player with the hammer in hand.
    public static void Build()
    {
        ZoneSystem.instance.groundHeight = 0;
        GameObject effect = new GameObject("fx_dragon_land");
        foreach (string name in new[] { "poff_ring", "pebbles", "rocks" })
        {
            new GameObject(name).AddComponent<ParticleSystem>().transform.parent = effect.transform;
        }
        ZNetScene.instance.prefabs = new() { effect };
        camera = new GameObject("camera");
        camera.AddComponent<GameCamera>();
        player = new GameObject("player").AddComponent<Player>();
        player.m_rightItem = new ItemDrop.ItemData();
        player.m_rightItem.m_shared.m_name = "$item_hammer";
    }

    public static GameObject LoadPlugin()
    {
        GameObject host = new GameObject("BepInEx_Manager");
        host.AddComponent<PieceMove.PieceMove>();
        return host;
    }

    public static GameObject AddPiece(string name, Piece.PieceCategory category, Vector3 position)
    {
        GameObject piece = new GameObject(name) { layer = LayerMask.NameToLayer("piece") };
        piece.transform.position = position;
        piece.AddComponent<Piece>().m_category = category;
        piece.AddComponent<WearNTear>();
        piece.AddComponent<ZNetView>();
        piece.AddComponent<Collider>();
        return piece;
    }

    // The player stands `distance` metres before the piece on the ground, the camera 1.6 m up, aimed at it.
    public static void StandBefore(GameObject piece, float distance)
    {
        Vector3 p = piece.transform.position;
        player.transform.position = new Vector3(p.x, ZoneSystem.instance.groundHeight, p.z - distance);
        camera.transform.position = player.transform.position + Vector3.up * 1.6f;
        Vector3 look = p - camera.transform.position;
        camera.transform.rotation = Quaternion.Euler(-MathF.Atan2(look.y, look.z) * 180 / MathF.PI, 0, 0);
    }

    // One frame with the key pressed down, or let go.
    public static void Press(string key)
    {
        Input.keyDown = key;
        Frame.Run();
    }

    public static void Release(string key)
    {
        Input.keyUp = key;
        Frame.Run();
    }

    // Frames until the piece has no fall controller left, at most 1000; returns how many ran.
    public static int Land(GameObject piece)
    {
        int frames = 0;
        for (; piece.GetComponent<FallPieceObject>() && frames < 1000; frames++) Frame.Run();
        return frames;
    }

    // The mod's controllers left on objects.
    public static int Controllers() => new[] { typeof(MovePieceObject), typeof(FallPieceObject), typeof(BindObjectToAnother) }.Sum(t => Resources.FindObjectsOfTypeAll(t).Length);
}
