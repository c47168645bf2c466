/*
 * Runs the client side of login and character choice in a Godot multiplayer game. A button press
 * builds an ENet client peer and installs it on the node's multiplayer API. When the link to the
 * server is up, the typed login and password go to NetworkManager for checking. Other classes then
 * call ConnectionSuccessfull, CreateHUD and the character-creation handlers, which switch which UI
 * panels are visible and take input. The static instance gives them access to this node and its
 * character list, and SQLNewCharacter builds the statements that create a character with its stats
 * and sub-stats.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

public partial class ClientUDP : Node
{
	// Called when the node enters the scene tree for the first time.

	private ENetMultiplayerPeer peer;

	[Export]
	public LineEdit login;
	[Export]
	public LineEdit password;
	/// <summary>
	/// Passed to AskForCharacter when the character list reloads; nothing in this class assigns it.
	/// </summary>
	public int userIdInDB;
	[Export]
    public Node loginpass;
	[Export]
    public Node CharacterList;
	[Export]
	public Node CreationForm;
	[Export]
    public LineEdit gameCharacterName;
	public string gameCharacterNameText;

	public GameCharacterData currentGameCharacter;
	public static ClientUDP instance;
	/// <summary>
	/// Cleared on every reload; its count decides whether a new character may be created.
	/// </summary>
	public List<GameCharacterData> listGameCharactersData = new List<GameCharacterData>();

    public override void _Ready()
	{
		instance = this;
	}

	private void CreateClient(string address,int port)
	{
		NetworkManager.instance.tempName = "client";
		// A press after a failed connection does not add the handlers twice.
		this.Multiplayer.PeerConnected -= PeerConnected;
		this.Multiplayer.ConnectedToServer -= ConnectedToServer;
		this.Multiplayer.ServerDisconnected -= DisconnectedToServer;
		this.Multiplayer.PeerConnected += PeerConnected;
		this.Multiplayer.ConnectedToServer += ConnectedToServer;
		this.Multiplayer.ServerDisconnected += DisconnectedToServer;
        peer = new ENetMultiplayerPeer();
		Godot.Error error = peer.CreateClient(address,port);
		// On failure the handlers stay attached but no peer is installed, so another press simply
		// tries again.
		if(error != Error.Ok){
			GD.Print("error cannot to host! :"+error);
			return;
		}
		NetworkManager.instance.isClient=true;
		// ENet peers can only talk when both ends use the same compression mode, so the server has
		// to use the range coder too.
		peer.Host.Compress(ENetConnection.CompressionMode.RangeCoder);
		// Installing the peer starts the connection; the ConnectedToServer handler runs later,
		// once the handshake completes.
		this.Multiplayer.MultiplayerPeer = peer;


		
		GD.Print("Connect avec le Client");
		((CanvasItem)NetworkManager.instance.nodeClient).Visible = false;
		((CanvasItem)NetworkManager.instance.nodeServer).Visible = false;
		
	}

	public void OnClientButtonPressed()
		{
			GD.Print("Pressed Client");
			// The port is always 8910; only the address comes from DataConnector.
			CreateClient(DataConnector.dataConnector.ip,8910);
		}

	private void ConnectedToServer(){
		GD.Print("coucou nouveau client sur le serveur");
		// The credentials are read when the connection completes, not when the button was pressed.
		NetworkManager.instance.authentificationCheck(login.Text, password.Text);
	}

	private void PeerConnected(long id ){
		
		GD.Print("coucou ami");
	}

	private void DisconnectedToServer(){
	
		GD.Print("connection end from server");
	}

	public void ConnectionSuccessfull(){
		loginpass.SetProcess(false);
		loginpass.SetProcessInput(false);
		((CanvasItem)loginpass).Visible = false;

		CharacterList.SetProcess(true);
		CharacterList.SetProcessInput(true);
		((CanvasItem)CharacterList).Visible = true;
	}

	public void CreateHUD(){
		GD.Print("CreateHUD");
		PackedScene myScene = (PackedScene)GD.Load("res://Client/HUD/MainScenes/HUD.tscn");
		Node hud = myScene.Instantiate();
		NetworkManager.instance.mainNode.AddChild(hud);
		// Not awaited: CreateHUD returns as soon as the HUD is added, and the lists are filled
		// once both singletons exist.
		CharacterInfoHUD();
	}
	private async Task CharacterInfoHUD(){
		await WaitForSingletonStart();
		CharacterStatManager.instance.CreationCharacterStatList();
		CharacterStatManager.instance.CreationStuffStatList();
		WarFieldHUD.instance.CreationWarFieldList();
	}

	private async Task WaitForSingletonStart(){
	
		// Polls every 100 ms for as long as either singleton is still null.
		while(CharacterStatManager.instance == null || WarFieldHUD.instance == null){
			await Task.Delay(100); // Attends de manière asynchrone sans bloquer le thread principal.
		}
	}

	public void OnClickCreateNewCharacter(){
		
		// Refuses only at four or more characters, so with three the form still opens and a fourth
		// can be made.
		if(instance.listGameCharactersData.Count>3){
			GD.Print("trop de personnage");return;
		}
		GD.Print("CreateNewCharacter");

		CharacterList.SetProcess(false);
		CharacterList.SetProcessInput(false);
		((CanvasItem)CharacterList).Visible = false;
		
		CreationForm.SetProcess(true);
		CreationForm.SetProcessInput(true);
		NewCharacterScrollView.instance.CreationStatList();
		((CanvasItem)CreationForm).Visible = true;

		
	}
	public void OnClickValidateCreateNewCharacter(){
		GD.Print("ValidateCreateNewCharacter");
		// Both arrays follow the order of playerStat, and SQLNewCharacter pairs them by index.
		string[] statIds = NewCharacterScrollView.instance.playerStat.Select(stat => ((NewCharacterStatScrollItem)stat).statId).ToArray();
		string[] statNumbers = NewCharacterScrollView.instance.playerStat.Select(stat => ((NewCharacterStatScrollItem)stat).statNumber.Text).ToArray();

		CreationForm.SetProcess(false);
		CreationForm.SetProcessInput(false);
		((CanvasItem)CreationForm).Visible = false;

		CharacterList.SetProcess(true);
		CharacterList.SetProcessInput(true);
		((CanvasItem)CharacterList).Visible = true;

		NetworkManager.instance.CreateNewCharacter(gameCharacterName.Text, statIds, statNumbers);
		ReloadCharacterList();
	}
	private async Task ReloadCharacterList(){

		// Old entries are freed and the lists cleared, so the server's reply rebuilds them from
		// scratch.
		foreach(Node n in CharacterScrollView.instance.characters){
			n.QueueFree();			
		}
		CharacterScrollView.instance.characters.Clear();
		listGameCharactersData.Clear();
		

		GD.Print("wait");
		// AskForCharacter is sent half a second after the CreateNewCharacter request.
		await Task.Delay(500);
		GD.Print("end wait");

		NetworkManager.instance.AskForCharacter(userIdInDB);
	}
	// The statements that create a character for that user, run by the server: values as parameters.
	public List<(string, object[])> SQLNewCharacter(string name, int userIdInDB, string[] statIds, string[] statNumbers){
		// The character row comes first: the stat statements below look it up by user and name, so
		// the list must run in order.
		List<(string, object[])> stringQuery = new List<(string, object[])>();

		//ADD NEW CHARACTER
		stringQuery.Add(("INSERT INTO GameCharacters (name, money, timeUnit, userId, otherInfo, exp, level, rpId, isWarCharacter) values (?,0,0,?,null,0,1,?,0);",
		new object[] { name, userIdInDB, RolePlayManager.currentRolePlay.Id.Substring(2) }));

		//ADD STAT
		for (int i = 0; i < statIds.Length; i++)
	    {
			string statNumberText = statNumbers[i];
			// Empty text becomes "0".
			if(statNumberText == "")
			statNumberText = "0";
			// Text that fails invariant-culture parsing also becomes "0". For example "12.5" is
			// kept, while "12,5" fails and is stored as "0". The original text is sent, not the
			// parsed number.
			if(!double.TryParse(statNumberText, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
			statNumberText = "0";
		
			// If the user has several characters with this name, the SELECT inserts one row for
			// each of them.
			stringQuery.Add(("INSERT INTO PlayerStats (gameCharacterId, statId, base, mj, stuff, bonus, baseCheck, mjCheck, stuffCheck,bonusCheck) SELECT id,?,?, 0, 0, 0, 0, 0, 0, 0 FROM GameCharacters WHERE userId = ? AND name = ?;",
			new object[] { statIds[i].Substring(2), statNumberText, userIdInDB, name }));
			
		}
		// Every sub-stat of the current role-play gets a row with all values at zero.
		foreach (SubStatData subStat in RolePlayManager.currentRolePlay.SubStatDictionnary.Values)
		{
			stringQuery.Add(("INSERT INTO PlayerSubStat (gameCharacterId, statId, base, mj, stuff, bonus) SELECT id,?,0, 0, 0, 0 FROM GameCharacters WHERE userId = ? AND name = ?;",
			new object[] { subStat.Id.Substring(2), userIdInDB, name }));
		
		}
		

		
		return stringQuery;
	}
}
