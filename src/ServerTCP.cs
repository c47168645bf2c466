/*
 * Starts a Godot TcpServer listening on loopback when the server button handler runs and logs
 * whether the bind succeeded. After a successful bind it registers logging handlers on the connect
 * and disconnect delegates. A static helper checks whether a loopback port already accepts
 * connections.
 */
using Godot;
using System.Net.Sockets;

public partial class ServerTCP : Node
{
    public delegate void Clientconnect();

    public delegate void Clientdisconnect();

    public Clientdisconnect clientdisconnect;
    public Clientconnect clientconnect;



    public override void _Ready()
    {

    }

    // Méthode pour créer le serveur
    private void CreateServer(string adress, int port)
    {
        TcpServer server = new TcpServer();
        Error tcpErr = server.Listen(3569, "127.0.0.1");
        GD.Print(tcpErr);
        if (tcpErr == Error.Ok)
        {
            GD.Print("Serveur en attente de connexion sur le port", port);

            // Écouter les événements
            clientdisconnect += OnClientDisconnected;
            clientconnect += OnClientConnected;
        }
        else
        {
            GD.Print("Erreur lors de la liaison du serveur au port", port);
        }
        GD.Print("Creation du serveur");
    }
    public void OnServerButtonPressed()
    {

        GD.Print("Pressed Server");
        
        CreateServer("localhost", 3569);
    }
    // Méthode appelée lorsqu'un client se déconnecte
    private void OnClientDisconnected()
    {
       GD.Print("Un client a été déconnecté");
    }
    private void OnClientConnected()
    {
        GD.Print("Un client a été connecté");
    }
    //check if a port is used or not 
    static bool IsPortAvailable(int port)
    {
        // Starts as true and becomes false only if the loopback connect succeeds. A listening port
        // therefore gives false, and a SocketException (nothing accepting there) leaves it true.
        bool ok = true;
        using (var client = new TcpClient())
        {
            try
            {
                client.Connect(System.Net.IPAddress.Loopback, port);
                ok = false;
            }
            catch (SocketException)
            {
                // this is actually a good thing
            }
        }
        return ok;
    }
}
