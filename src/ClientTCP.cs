using Godot;

public partial class ClientTCP : Node
{
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
	}

	// Called every frame. 'delta' is the elapsed time since the previous frame.
	public override void _Process(double delta)
	{
	}
	/// <summary>
	/// The address and port arguments are only used in the printed messages.
	/// </summary>
	private void CreateClient(string adress,int port)
		{
			var peer = new StreamPeerTcp();
			Godot.Error error = peer.ConnectToHost("127.0.0.1",3569);
			// Ok only means the connection attempt has started, not that the server answered.
			if (error == Godot.Error.Ok){
				GD.Print("client connecté sur le port :" ,port);

			}else{
				GD.Print("Erreur lors de la liaison avec le serveur sur le port :" ,port);
			}
		
			GD.Print("Connect to serveur");	
		}
	public void OnClientButtonPressed()
		{
			GD.Print("Pressed Client");
			CreateClient("localhost",3569);
		}
}
