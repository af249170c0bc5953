/*
 * Drives a landed crew through the action bar to check turret building. Placing charges ore and
 * crystal and leaves a Placeable placeholder, which after a few seconds becomes a Turret under
 * construction that the engineer repairs to full. The building can then be scuttled or cancelled,
 * and a cancel refunds the cost. PlaceTurret is the shared step: it selects an engineer, clicks
 * BuildTurret and clicks a ground spot near it, and returns that spot so a test can try the same
 * tile again.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 16: building from the action bar, cancelling, scuttling, and the placeholder that refunds
/// itself.
/// </summary>
public class BuildingTests : CrewHost
{
    Vector3 PlaceTurret(AgentController engineer)
    {
        Select(engineer);
        // The spot comes from InSight around the engineer with 5f, so a test can build there or
        // send someone to it.
        Vector3 spot = InSight(engineer.transform.position, 5f);
        Input("click BuildTurret");
        ClickGround(spot);
        return spot;
    }

    [Fact]
    public void EngineersRaiseABuildingWhereItIsPlaced()
    {
        Land();
        AgentController engineer = Crew(0);
        engineer.CurrentMode = AgentController.Mode.Engineer;
        // The literal holds a backslash followed by n, and Replace turns it into a real newline so
        // it matches the description's line break. The cost line names the 30 ore and 2 crystal
        // that the later checks subtract and refund.
        Assert.Equal("Build a turret that shoots at creatures in range.\\nORE: 30, CRYSTAL: 2".Replace("\\n", "\n"), new ActionBuild(Game.ActionData.Actions["build_turret"]).GetDescription());

        PlaceTurret(engineer);
        // 50 ore and 5 crystal at the start, less the turret's 30 and 2, leave 20 and 3. The cost
        // is taken when the placeholder goes down, before anything is built.
        Assert.Equal(20, Game.Instance.gameData.resources["ore"]);
        Assert.Equal(3, Game.Instance.gameData.resources["crystal"]);
        Assert.NotNull(Object.FindObjectOfType<Placeable>());

        Input("wait 3");
        Assert.Null(Object.FindObjectOfType<Placeable>());
        Turret turret = Object.FindObjectOfType<Turret>();
        Health health = turret.GetComponent<Health>();
        Assert.Same(Game.ActionData.Actions["build_turret"], turret.GetComponent<Constructable>().build_action);
        Assert.True(health.UnderConstruction);

        // The engineer repairs it up to full, which finishes it.
        Input("wait 17");
        Assert.True(health.IsBuilt);
        Assert.Equal(30, health.currentHealth);
        // The grid cell under the finished turret is looked up by its position in Cells, and it
        // must no longer be pathable.
        Assert.False(MapController.Instance.GroundGrid.IsCellPathable(MapController.Instance.GroundGrid.Cells.ToList().IndexOf(MapController.Instance.GroundGrid.GetCellAtPoint(turret.transform.position)), 0));

        // Scuttling marks the selected building; the engineer then takes it apart.
        PlayerController.Instance.Selected.Clear();
        PlayerController.Instance.Selected.Add(turret.GetComponent<Unit>());
        Input("click Scuttle");
        Assert.True(health.MarkForScuttle);
        Input("wait 10");
        Assert.True(health.IsDead);
    }

    [Fact]
    public void CancellingAnUnfinishedBuildingRefundsIt()
    {
        Land();
        AgentController engineer = Crew(0);
        Vector3 spot = PlaceTurret(engineer);

        // Nothing more is built on its tile, while it is a placeholder or once it is a building,
        // and nothing is paid for it.
        string refused = "Can't build Buildings/TurretPlaceholder there: too close to a building";
        // Ore is topped back up to the price so that the refusals are not caused by a shortage,
        // and so that any charge would show as a drop from 30.
        Game.Instance.gameData.resources["ore"] = 30;
        Input("click BuildTurret");
        ClickGround(spot);
        Assert.Contains(refused, log);
        Input("wait 3");
        Turret turret = Object.FindObjectOfType<Turret>();
        Assert.NotNull(turret);
        Input("click BuildTurret");
        ClickGround(spot);
        // Two refusals in the log, and no new placeholder, means neither the placeholder nor the
        // finished turret let a second building onto its tile.
        Assert.Equal(2, log.Count(l => l == refused));
        Assert.Null(Object.FindObjectOfType<Placeable>());
        Assert.Equal(30, Game.Instance.gameData.resources["ore"]);

        PlayerController.Instance.Selected.Clear();
        PlayerController.Instance.Selected.Add(turret.GetComponent<Unit>());
        // With the turret selected, the cancel description lists the turret's own cost, which is
        // what the refund below adds back.
        Assert.Equal("Cancel the construction and refund its cost.\nORE: 30, CRYSTAL: 2", new ActionCancelConstruction(Game.ActionData.Actions["cancel"]).GetDescription());
        Input("click Cancel", "wait 0.1");
        // The turret is tested with == rather than Assert.Null, because a destroyed Unity object
        // compares equal to null only through its overloaded operator.
        Assert.True(turret == null);
        // Refund: 30 + 30 = 60 ore and 3 + 2 = 5 crystal.
        Assert.Equal(60, Game.Instance.gameData.resources["ore"]);
        Assert.Equal(5, Game.Instance.gameData.resources["crystal"]);
    }

    [Fact]
    public void APlaceholderNobodyGoesToRefundsItself()
    {
        Land();
        AgentController engineer = Crew(0);
        Vector3 elsewhere = InSight(engineer.transform.position, 4f);
        PlaceTurret(engineer);
        // With the engineer still selected, the second ground click sends it elsewhere instead of
        // to the placeholder, so the placeholder removes itself and hands back its 30 ore (20 + 30
        // = 50).
        ClickGround(elsewhere);
        Input("wait 0.1");
        Assert.Null(Object.FindObjectOfType<Placeable>());
        Assert.Equal(50, Game.Instance.gameData.resources["ore"]);

        // Without the ore for it, nothing is placed.
        Game.Instance.gameData.resources["ore"] = 10;
        // 10 ore is under the 30 the turret costs, so no placeholder appears and nothing is taken.
        PlaceTurret(engineer);
        Assert.Null(Object.FindObjectOfType<Placeable>());
        Assert.Equal(10, Game.Instance.gameData.resources["ore"]);
    }
}
