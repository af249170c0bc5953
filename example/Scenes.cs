using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, as the scene files hold them: their objects, components, fields and the
/// events wired in the inspector.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        UnityHost.RegisterScene("MainMenu", MainMenu);
    }

    /// <summary>A grid of chunksX by chunksZ chunks of 16 by 16 cells, centred on the origin.</summary>
    public static HexGrid Grid(string name, int chunksX, int chunksZ)
    {
        HexGrid grid = new GameObject(name).AddComponent<HexGrid>();
        grid.chunkPrefab = Prefabs.Chunk.GetComponent<HexGridChunk>();
        grid.chunkCountX = chunksX;
        grid.chunkCountZ = chunksZ;
        return grid;
    }

    static void EventSystem()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    static void MainMenu()
    {
        EventSystem();
        Transform canvas = Ui.Canvas("Canvas").transform;
        MainMenuEvents menu = canvas.gameObject.AddComponent<MainMenuEvents>();

        menu.motdPanel = Ui.Object(canvas, "MotdPanel", false);
        menu.debugPanel = Ui.Object(canvas, "DebugPanel", false);
        menu.loadingPanel = Ui.Object(canvas, "LoadingPanel", false);
        Ui.Text(menu.loadingPanel.transform, "LoadingText", "LOADING...");

        GameObject panel = menu.menuPanel = Ui.Object(canvas, "MenuPanel");
        menu.continueButton = Ui.Button(panel.transform, "Continue", menu.OnContinue);
        menu.newGameButton = Ui.Button(panel.transform, "NewGame", menu.OnNewGame);
        Ui.Button(panel.transform, "Options", menu.OnOptions);
        Ui.Button(panel.transform, "Credits", menu.OnCredits);
        menu.exitButton = Ui.Button(panel.transform, "Exit", menu.OnExit);
        Ui.Button(canvas, "Logo", menu.OnLogoButton);

        GameObject confirm = Ui.Object(canvas, "ConfirmPanel", false);
        ConfirmOverlay overlay = menu.confirmPanel = confirm.AddComponent<ConfirmOverlay>();
        overlay.titleText = Ui.Text(confirm.transform, "Title");
        overlay.bodyText = Ui.Text(confirm.transform, "Text");
        overlay.confirmButton = Ui.Button(confirm.transform, "Confirm", overlay.OnConfirm);
        overlay.confirmLabel = overlay.confirmButton.GetComponentInChildren<Text>(true);
        overlay.cancelLabel = Ui.Button(confirm.transform, "Cancel", overlay.OnCancel).GetComponentInChildren<Text>(true);
    }
}
