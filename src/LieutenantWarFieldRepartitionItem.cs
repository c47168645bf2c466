/*
 * Holds a lieutenant button, portrait, war field and lieutenant, which starts null.
 */
using Godot;

public partial class LieutenantWarFieldRepartitionItem : Node
{
	public WarField warfield;
	[Export]
	public Button lieutenantButton;

	[Export]
	public TextureRect lieutenantTexture;


	public WarCharacter lieutenant = null;
}
