/*
 * xUnit tests that drive the plug-in inside the stubbed world. Each test reloads the plug-in
 * through Host.Load with an optional config, places pieces, and presses keys or runs frames. It
 * then asserts on controllers, positions, the ZDO, support and spawned effects. JobTests follow
 * each feature end to end; RuleTests cover grab refusals, the ground clamp, landing height by name
 * and patching only when enabled.
 */
using System.Linq;
using HarmonyLib;
using PieceMove;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job, in the order of ../shared/jobs.md.
public class JobTests
{
    [Fact]
    public void Load_TakesHotkeyAndCategoriesFromConfigFile()
    {
        // Expects categories to be read case-insensitively with spaces trimmed and "bogus"
        // skipped, and B to replace V. The Building wall is therefore refused, and the Furniture
        // chest is taken only with b.
        Host.Load("Mod_Hotkey = B\nAllowed_Categories =  FURNITURE , bogus");
        GameObject wall = Host.PieceInFront("stone_wall");
        World.Press("b");
        Assert.False(wall.GetComponent<MovePieceObject>());
        GameObject chest = Host.PieceInFront("chest", Piece.PieceCategory.Furniture);
        World.Press("v");
        Assert.False(chest.GetComponent<MovePieceObject>());
        World.Press("b");
        Assert.True(chest.GetComponent<MovePieceObject>());
    }

    [Fact]
    public void Update_PicksUpPieceWithHammerAndHotkey()
    {
        Host.Load();
        GameObject piece = Host.PieceInFront("wood_beam");
        piece.AddComponent<FallPieceObject>();
        // Zeroed so that the 3.4 asserted below can only come from the grab, with the player
        // standing 3 m away.
        PieceMove.PieceMove.moveDistance = 0;
        World.Press("v");
        Assert.True(piece.GetComponent<MovePieceObject>());
        Assert.False(piece.GetComponent<FallPieceObject>());
        Assert.Equal(3.4f, PieceMove.PieceMove.moveDistance);
        Assert.Equal("interact", World.player.GetComponent<ZSyncAnimation>().lastTrigger);
    }

    [Fact]
    public void MovePieceObject_StepsTowardViewPointAndTurnsWithScroll()
    {
        GameObject piece = Host.Carried("Move_Speed = 2");
        World.camera.transform.rotation = Quaternion.identity;
        WearNTear wear = piece.GetComponent<WearNTear>();
        wear.m_support = 0;
        // With the camera at identity its forward is +z. From the player at (0, 0, 2) the target
        // is (0.3, 2, 5.4), about 1.58 m from the start at (0, 0.5, 5).
        Vector3 start = piece.transform.position, target = World.player.transform.position + new Vector3(0.3f, 2, 3.4f);
        Input.scroll = 1;
        Frame.Run();
        // At Move_Speed 2 one frame moves 0.1 m, and the next assertion checks that the step
        // points straight at the target.
        Assert.Equal(0.1f, Vector3.Distance(start, piece.transform.position), 4);
        Assert.Equal(Vector3.Distance(start, target) - 0.1f, Vector3.Distance(piece.transform.position, target), 4);
        Assert.Equal(80f, piece.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(100f, wear.m_support);
        // At 0.1 m a frame, the 1.58 m take about 16 frames, well within 100.
        Frame.Run(100);
        Assert.Equal(0f, Vector3.Distance(piece.transform.position, target), 4);
    }

    [Fact]
    public void Update_DropsPieceOnKeyUp()
    {
        GameObject piece = Host.Carried();
        World.Release("v");
        Assert.False(piece.GetComponent<MovePieceObject>());
        Assert.True(piece.GetComponent<FallPieceObject>());
    }

    [Fact]
    public void FallPieceObject_WaitsThenLandsWithZdoSupportAndEffect()
    {
        GameObject piece = Host.Carried();
        World.camera.transform.rotation = Quaternion.identity;
        Input.scroll = 1;
        Frame.Run(100);
        piece.GetComponent<WearNTear>().m_support = 0;
        World.Release("v");
        Vector3 carried = piece.transform.position;
        // For these ten frames after the drop, the piece is expected to hang where it was let go.
        Frame.Run(10);
        Assert.Equal(carried, piece.transform.position);
        World.Land(piece);
        Assert.False(piece.GetComponent<FallPieceObject>());
        // Ground 0, plus 0.5, plus the wood_beam padding of 1 from the padding theory below.
        Assert.Equal(1.5f, piece.transform.position.y, 4);
        Assert.Equal(piece.transform.position, piece.GetComponent<ZNetView>().m_zdo.position);
        // One scroll at the default speed is expected to turn 40 degrees, against the 80 expected
        // at Move_Speed 2 above.
        Assert.Equal(40f, piece.GetComponent<ZNetView>().m_zdo.rotation.eulerAngles.y, 3);
        Assert.Equal(100f, piece.GetComponent<WearNTear>().m_support);
        // Last picks the copy spawned by the landing, since the prefab made in World.Build comes
        // first in creation order.
        ParticleSystem[] particles = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>().Last(o => o.name == "fx_dragon_land").GetComponentsInChildren<ParticleSystem>();
        // Of the prefab's three particle children, rocks is expected to be gone and the other two
        // scaled to 0.3.
        Assert.Equal(new[] { "poff_ring", "pebbles" }, particles.Select(p => p.name));
        Assert.All(particles, p => Assert.Equal(0.3f, p.transform.localScale.x));
    }

    [Fact]
    public void CanBeRemoved_FalseWhileCarriedFallingOrBound()
    {
        Host.Load();
        GameObject piece = Host.PieceInFront("wood_beam");
        WearNTear wear = piece.GetComponent<WearNTear>();
        // The stub always answers true, so each false below has to come from the plug-in's patch.
        Assert.True(wear.CanBeRemoved());
        World.Press("v");
        Assert.False(wear.CanBeRemoved());
        World.Release("v");
        Assert.False(wear.CanBeRemoved());
        World.Land(piece);
        Assert.True(wear.CanBeRemoved());
        piece.AddComponent<BindObjectToAnother>().Setup(Host.PieceInFront("stone_floor"), piece);
        Assert.False(wear.CanBeRemoved());
    }

    [Fact]
    public void OnDestroy_RemovesEveryController()
    {
        GameObject host = Host.Load();
        GameObject carried = Host.PieceInFront("wood_beam");
        World.Press("v");
        Host.PieceInFront("stone_floor").AddComponent<FallPieceObject>();
        GameObject bound = Host.PieceInFront("chest");
        bound.AddComponent<BindObjectToAnother>().Setup(carried, bound);
        // One of each: a move controller on the carried beam, a fall controller on the floor and a
        // bind controller on the chest.
        Assert.Equal(3, World.Controllers());
        // The stub's Destroy calls OnDestroy on the host's components, and after that the count
        // must fall to 0.
        UnityEngine.Object.Destroy(host);
        Assert.Equal(0, World.Controllers());
    }

    [Fact]
    public void BindObjectToAnother_KeepsOffsetFromMainAndTurnsWithScroll()
    {
        Host.Load();
        GameObject main = World.AddPiece("stone_floor", Piece.PieceCategory.Building, new Vector3(0, 0.5f, 5));
        GameObject bound = World.AddPiece("chest", Piece.PieceCategory.Furniture, new Vector3(2, 1.5f, 5));
        bound.AddComponent<BindObjectToAnother>().Setup(main, bound);
        // The chest starts 2 m along x and 1 m above the floor. Keeping that offset with the floor
        // at (10, 3, 0) gives the expected (12, 4, 0).
        main.transform.position = new Vector3(10, 3, 0);
        Input.scroll = 1;
        Frame.Run();
        Assert.Equal(0f, Vector3.Distance(new Vector3(12, 4, 0), bound.transform.position), 4);
        Assert.Equal(40f, bound.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(100f, bound.GetComponent<WearNTear>().m_support);
    }
}

// The rules the jobs rest on.
public class RuleTests
{
    /// <summary>
    /// Each row is one refusal: no item, an axe, a piece 11 m away, the three ship names, a
    /// category outside the list, and an empty list.
    /// </summary>
    [Theory]
    [InlineData("", "wood_beam", Piece.PieceCategory.Building, 3f, null)]
    [InlineData("", "wood_beam", Piece.PieceCategory.Building, 3f, "$item_axe")]
    [InlineData("", "wood_beam", Piece.PieceCategory.Building, 11f, "$item_hammer")]
    [InlineData("", "VikingShip", Piece.PieceCategory.Misc, 3f, "$item_hammer")]
    [InlineData("", "Karve", Piece.PieceCategory.Misc, 3f, "$item_hammer")]
    [InlineData("", "Raft", Piece.PieceCategory.Misc, 3f, "$item_hammer")]
    [InlineData("Allowed_Categories = Building", "chest", Piece.PieceCategory.Furniture, 3f, "$item_hammer")]
    [InlineData("Allowed_Categories =", "wood_beam", Piece.PieceCategory.Building, 3f, "$item_hammer")]
    public void Grab_Refused(string config, string name, Piece.PieceCategory category, float distance, string item)
    {
        Host.Load(config);
        World.player.m_rightItem = item == null ? null : new ItemDrop.ItemData { m_shared = { m_name = item } };
        GameObject piece = Host.PieceInFront(name, category, distance);
        World.Press("v");
        Assert.False(piece.GetComponent<MovePieceObject>());
    }

    [Fact]
    public void Grab_WithoutHammerWhenNotNeeded_HeldUntilKeyUp()
    {
        Host.Load("Is_Hammer_Needed = false");
        World.player.m_rightItem = null;
        GameObject piece = Host.PieceInFront("wood_beam");
        World.Press("v");
        // This extra frame, with no key up, shows that the hold outlasts the press frame.
        Frame.Run();
        Assert.True(piece.GetComponent<MovePieceObject>());
    }

    [Fact]
    public void Update_DropsPieceWhenHammerPutAway()
    {
        GameObject piece = Host.Carried();
        World.player.m_rightItem = null;
        Frame.Run();
        Assert.False(piece.GetComponent<MovePieceObject>());
        Assert.True(piece.GetComponent<FallPieceObject>());
    }

    [Fact]
    public void MovePieceObject_NeverBelowGround()
    {
        GameObject piece = Host.Carried();
        // Pitched 90 degrees, the forward is (0, -1, 0), so the view point lies below ground and y
        // has to stop at exactly 0.
        World.camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        Frame.Run(100);
        Assert.Equal(0f, piece.transform.position.y);
    }

    [Theory]
    [InlineData("wood_pole_log_4", 2f)]
    [InlineData("wood_stake", -1.5f)]
    [InlineData("stone_pillar", 0.5f)]
    [InlineData("wood_beam", 1f)]
    [InlineData("wood_pole_cross", 0f)]
    [InlineData("wood_wall_roof", 0f)]
    [InlineData("wood_roof_top", 0f)]
    [InlineData("wood_roof_corner", 0f)]
    [InlineData("stone_floor", 0f)]
    public void FallPieceObject_PadsLandingByName(string name, float padding)
    {
        Host.Load();
        GameObject piece = Host.Landed(name);
        // A piece dropped from 5 m onto ground 0 ends at 0.5 plus its padding, so wood_stake lands
        // at -1.0 and wood_pole_log_4 at 2.5.
        Assert.Equal(0.5f + padding, piece.transform.position.y, 4);
    }

    [Fact]
    public void FallPieceObject_LandsOnPieceBelow()
    {
        Host.Load();
        // The floor's unit box tops out at y 1.0, so the chest is expected at 1.0 + 0.5 = 1.5,
        // against 0.5 on bare ground.
        World.AddPiece("stone_floor", Piece.PieceCategory.Building, new Vector3(0, 0.5f, 5));
        GameObject piece = Host.Landed("chest");
        Assert.Equal(1.5f, piece.transform.position.y, 4);
    }

    [Fact]
    public void FallPieceObject_NoEffectWhenDisabled()
    {
        Host.Load("Disable_SpecialEffect = true");
        GameObject piece = Host.Landed("chest");
        Assert.False(piece.GetComponent<FallPieceObject>());
        // Only the prefab from World.Build is left, so the landing spawned no effect.
        Assert.Single(Resources.FindObjectsOfTypeAll(typeof(GameObject)), o => o.name == "fx_dragon_land");
    }

    [Fact]
    public void Awake_PatchesAndGrabsOnlyWhenEnabled()
    {
        // Counts prefixes on the stub's CanBeRemoved. Harmony patches last for the whole process,
        // so patches from earlier tests are already included in before.
        int Prefixes() => Harmony.GetPatchInfo(typeof(WearNTear).GetMethod("CanBeRemoved"))?.Prefixes.Count ?? 0;
        int before = Prefixes();
        Host.Load("Mod_Enable = false");
        Assert.Equal(before, Prefixes());
        GameObject piece = Host.PieceInFront("wood_beam");
        World.Press("v");
        Assert.False(piece.GetComponent<MovePieceObject>());
        Host.Load();
        Assert.Equal(before + 1, Prefixes());
    }
}
