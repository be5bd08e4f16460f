/*
 * Runs the plug-in from the command line in the stubbed world. Each argument becomes a piece in a
 * row. For each piece the player steps in front of it, presses the configured hotkey, carries it
 * 40 frames with one scroll, lets go and waits for the landing, printing every stage. With two or
 * more pieces it then binds the last one to the first and carries the first. Finally it destroys
 * the plug-in's host to count the controllers left before and after. It exits with 1 and the usage
 * line on bad or no arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PieceMove;
using UnityEngine;

// The host's part: builds a small world, loads the plug-in, then for each piece presses the
// hotkey, carries it, scrolls, lets go and waits for the landing, printing what the plug-in did.
string usage = "usage: dotnet run --project example -- NAME[:Category] ...  (Category: " + string.Join(", ", Enum.GetNames<Piece.PieceCategory>()) + ")";
List<GameObject> pieces = new List<GameObject>();
foreach (string arg in args)
{
    string[] parts = arg.Split(':');
    // A name with no category becomes a Building. "chest:Furniture" gives a Furniture piece, but
    // "chest:furniture" prints usage because Enum.IsDefined matches names case-sensitively.
    string category = parts.Length > 1 ? parts[1] : "Building";
    if (parts[0] == "" || !Enum.IsDefined(typeof(Piece.PieceCategory), category))
    {
        Console.WriteLine(usage);
        return 1;
    }
    // Pieces sit 4 m apart along x at height 0.5, so the third is placed at (8, 0.5, 5).
    pieces.Add(World.AddPiece(parts[0], Enum.Parse<Piece.PieceCategory>(category), new Vector3(4 * pieces.Count, 0.5f, 5)));
}
if (pieces.Count == 0)
{
    Console.WriteLine(usage);
    return 1;
}

World.Build();
GameObject host = World.LoadPlugin();
// Reads the same key that the plug-in binds; ToLower turns the default "V" into the "v" that
// World.Press sets as the frame's key.
string hotkey = host.GetComponent<PieceMove.PieceMove>().Config.Bind("General", "Mod_Hotkey", "V").Value.ToLower();
ZSyncAnimation animation = World.player.GetComponent<ZSyncAnimation>();

foreach (GameObject piece in pieces)
{
    WearNTear wear = piece.GetComponent<WearNTear>();
    World.StandBefore(piece, 3);
    // Cleared so that the trigger printed below can only come from this grab.
    animation.lastTrigger = null;
    World.Press(hotkey);
    if (!piece.GetComponent<MovePieceObject>())
    {
        Console.WriteLine($"{piece.name}: not grabbed");
        continue;
    }
    Console.WriteLine($"{piece.name}: grabbed, animation trigger '{animation.lastTrigger}'");
    World.camera.transform.rotation = Quaternion.identity;
    Frame.Run(40);
    Input.scroll = 1;
    Frame.Run();
    Console.WriteLine($"  carried to {piece.transform.position}, turned to {piece.transform.rotation.eulerAngles.y:F0} degrees, support {wear.m_support}, CanBeRemoved: {wear.CanBeRemoved()}");
    int effects = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Count(o => o.name == "fx_dragon_land");
    World.Release(hotkey);
    Console.WriteLine($"  dropped: fall controller {(bool)piece.GetComponent<FallPieceObject>()}, move controller {(bool)piece.GetComponent<MovePieceObject>()}");
    int frames = World.Land(piece);
    // Skip drops the effects counted before the drop; this relies on FindObjectsOfTypeAll
    // returning objects in creation order.
    GameObject[] spawned = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>().Where(o => o.name == "fx_dragon_land").Skip(effects).ToArray();
    Console.WriteLine($"  landed at {piece.transform.position} after {frames} frames, ZDO position {piece.GetComponent<ZNetView>().m_zdo.position}, CanBeRemoved: {wear.CanBeRemoved()}");
    Console.WriteLine("  effect: " + (spawned.Length == 0 ? "none" : string.Join(", ", spawned[0].GetComponentsInChildren<ParticleSystem>().Select(p => $"{p.name} x{p.transform.localScale.x:F1}"))));
}

if (pieces.Count > 1)
{
    GameObject main = pieces[0], bound = pieces[^1];
    bound.AddComponent<BindObjectToAnother>().Setup(main, bound);
    World.StandBefore(main, 3);
    World.Press(hotkey);
    Frame.Run(30);
    Console.WriteLine($"{bound.name} bound to {main.name}: {main.name} carried to {main.transform.position}, {bound.name} at {bound.transform.position}, CanBeRemoved: {bound.GetComponent<WearNTear>().CanBeRemoved()}");
}

Console.WriteLine($"unload: {World.Controllers()} controllers before");
UnityEngine.Object.Destroy(host);
Console.WriteLine($"unload: {World.Controllers()} controllers after");
return 0;
