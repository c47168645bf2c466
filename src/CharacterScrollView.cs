/*
 * Fills a scroll container with one row per character and keeps every row added in a public list.
 * AddCharacterList loads the row scene, parents it under the exported container, then sets the
 * row's label and stored character, which that row's connect handler later makes current.
 */
using Godot;
using System.Collections.Generic;

public partial class CharacterScrollView : Node
{
	[Export] private Node scrollViewContentCharacter;
	public List<Node> characters = new List<Node>();

    public static CharacterScrollView instance;

	public override void _Ready()
	{
        // The static instance points at the last view readied.
        instance = this;
	}

    public void CreationCharacterList()
    {
        GD.Print("creation Character list appeller");
        Dictionary<string, EstateData> dico = new Dictionary<string, EstateData>();
		foreach (KeyValuePair<string, EstateData> curEstate in dico)
		{
            GD.Print("je trouve 1 valeur");
			PackedScene scrollViewItem = GD.Load<PackedScene>("res://my_scene.tscn");
			Node item = scrollViewItem.Instantiate();
			scrollViewContentCharacter.AddChild(item);
			characters.Add(item);
		}

    }

    public void AddCharacterList(GameCharacterData character)
    {
		GD.Print("CharacterScroolView line 44 : Add one character");
        PackedScene scrollViewItem = GD.Load<PackedScene>("res://Scenes/LoginScene/ClientHUD/Character/character_scroll_item.tscn");
        Node item = scrollViewItem.Instantiate();
        scrollViewContentCharacter.AddChild(item);
        characters.Add(item);
        
        // The cast throws if the loaded scene's root is not a CharacterScrollItem.
        CharacterScrollItem itemToSetup = (CharacterScrollItem)item;
        itemToSetup.NameText.Text = character.Name;
        itemToSetup.character = character;
		
    }
} // public partial class CharacterScrollView : Node
