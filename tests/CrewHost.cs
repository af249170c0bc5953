using System.Linq;
using UnityEngine;

/// <summary>
/// A level landed on, as a visit does: the Planet scene with its ship and crew.
/// </summary>
public abstract class CrewHost : Host
{
    protected void Land(SavedGame.Layout layout = SavedGame.Layout.Open)
    {
        SavedGame.Planet planet = Game.Instance.gameData.planets[0];
        planet.layout = layout;
        Game.Instance.currentPlanet = planet;
        UnityHost.LoadScene("Planet");
        Input("wait 0.2");
    }

    protected static AgentController Crew(int i)
    {
        return PlayerController.Instance.Agents[i];
    }

    /// <summary>The centre of an open cell about distance away from pos, in sight of it.</summary>
    protected static Vector3 InSight(Vector3 pos, float distance)
    {
        HexGrid grid = MapController.Instance.GroundGrid;
        for (int angle = 0; angle < 360; angle += 15)
        {
            Vector3 p = grid.GetTileCenterFromPoint(pos + Util.PointOnCircle(distance, angle * Mathf.Deg2Rad));
            if (grid.HasLOS(pos, p) && grid.IsPathClear(pos, p, new Pathfinder.PathParams()))
            {
                return p;
            }
        }
        throw new System.InvalidOperationException("nothing open in sight");
    }

    /// <summary>A creature stand-in: a targetable unit tagged Enemy with health, at pos.</summary>
    protected static Unit Dummy(Vector3 pos, int health = 100, string tag = "Enemy")
    {
        GameObject go = null;
        UnityHost.Build(() =>
        {
            go = new GameObject("Dummy");
            go.tag = tag;
            go.transform.position = pos;
            go.AddComponent<Unit>();
            go.AddComponent<Health>().startingHealth = health;
            go.AddComponent<UnitSounds>().soundSetName = "creature";
            go.AddComponent<CapsuleCollider>();
        });
        return go.GetComponent<Unit>();
    }

    /// <summary>Clicks where a point of the ground shows on the screen.</summary>
    protected static void ClickGround(Vector3 pos)
    {
        Vector3 screen = PlayerController.Instance.Camera.WorldToScreenPoint(pos);
        Input(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", screen.x, screen.y), "key Select");
    }

    protected static void Select(AgentController agent)
    {
        PlayerController.Instance.CameraController.target = agent.transform.position;
        PlayerController.Instance.CameraController.WarpToTarget();
        Vector3 screen = PlayerController.Instance.Camera.WorldToScreenPoint(agent.transform.position);
        Input(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", screen.x, screen.y), "key Select");
    }
}
