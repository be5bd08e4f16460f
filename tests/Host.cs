using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PieceMove;
using UnityEngine;

// Resets the world and the plug-in's static state between tests, then loads the plug-in again.
public static class Host
{
    // config: lines under [General] in BepInEx/config/PieceMove.Mod.cfg; null leaves no file.
    public static GameObject Load(string config = null)
    {
        foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(typeof(GameObject))) UnityEngine.Object.Destroy(o);
        Type plugin = typeof(PieceMove.PieceMove);
        ((List<Piece.PieceCategory>)plugin.GetField("Allowed_Categories", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        plugin.GetField("isHolding", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        Directory.CreateDirectory("BepInEx/config");
        File.Delete("BepInEx/config/PieceMove.Mod.cfg");
        if (config != null) File.WriteAllText("BepInEx/config/PieceMove.Mod.cfg", "[General]\n" + config + "\n");
        World.Build();
        return World.LoadPlugin();
    }

    // A piece on the ground in a row beside the others, the player `distance` metres before it.
    public static GameObject PieceInFront(string name, Piece.PieceCategory category = Piece.PieceCategory.Building, float distance = 3)
    {
        GameObject piece = World.AddPiece(name, category, new Vector3(4 * Resources.FindObjectsOfTypeAll(typeof(Piece)).Length, 0.5f, 5));
        World.StandBefore(piece, distance);
        return piece;
    }

    // A wood_beam picked up with the default hotkey.
    public static GameObject Carried(string config = null)
    {
        Load(config);
        GameObject piece = PieceInFront("wood_beam");
        World.Press("v");
        return piece;
    }

    // A piece given a fall controller 5 m up, after it has landed.
    public static GameObject Landed(string name)
    {
        GameObject piece = World.AddPiece(name, Piece.PieceCategory.Building, new Vector3(0, 5, 5));
        piece.AddComponent<FallPieceObject>();
        World.Land(piece);
        return piece;
    }
}
