/*
 * Row for one character: connecting stops and hides the client's character list, makes this
 * character current, then builds the HUD.
 */
using Godot;

public partial class CharacterScrollItem : Node
{
    [Export] public Label NameText { get; set; }

    public GameCharacterData character;

	public void OnConnectPressed()
	{
        ClientUDP.instance.CharacterList.SetProcess(false);
        ClientUDP.instance.CharacterList.SetProcessInput(false);
        ((CanvasItem)ClientUDP.instance.CharacterList).Visible = false;
        ClientUDP.instance.currentGameCharacter = character;
        ClientUDP.instance.CreateHUD();
    }

}
