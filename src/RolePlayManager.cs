/*
 * Reads connection settings from config.txt when the node becomes ready, then starts loading
 * role-play data through DataConnector. The first result is stored in the static currentRolePlay
 * and RolePlayDataLoaded is set to true. Other code, such as CharacterStatManager, reads
 * currentRolePlay statically, so it is null until that callback has run. A private helper can also
 * POST the same settings as a form to HarvestData.php.
 */
using Godot;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

public partial class RolePlayManager : Node
{
    public static RolePlayManager instance;

    public static RolePlayData currentRolePlay;
    public static DataConnector dataConnector;
    public bool RolePlayDataLoaded = false;
    public string username;
    public string password;
    public string mySQLserver;
    public string dbname;
    public string http;
    public string api;
    public string path;

    
    // Partie communication avec le serveur

    HttpClient client = new HttpClient();

    // Singleton

    // Start is called before the first frame update
    public override void _Ready()
    {
        instance = this;

        // The relative path resolves against the process working directory. File.ReadAllText
        // throws if the file is absent.
        string jsonfile = System.IO.File.ReadAllText("config.txt");
        JSONNode jsonData = JSON.Parse(jsonfile);

        username = jsonData["username"];
        password = jsonData["password"];
        mySQLserver = jsonData["mySQLserver"];
        dbname = jsonData["dbname"];
        http = jsonData["http"];
        api = jsonData["api"];
        path = jsonData["path"];


        // charge les donnée de rps :

        FillRolePlayData();    
    }


    /// <summary>
    /// Sends returnId "true" only when a callback is given. The callback runs only on a success
    /// status; any other status just prints the reason phrase.
    /// </summary>
    private async Task HarvestDataCoroutine(Action<string> callback = null)
    {
        var formContent = new FormUrlEncodedContent(
            new[] {
                        new KeyValuePair<string, string>("servername", mySQLserver ),
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password),
                        new KeyValuePair<string, string>("dbname", dbname),
                        new KeyValuePair<string, string>("returnId", callback != null ? "true" : "false"),
                }
        );


        var url = $"{http}://{api}/{path}/HarvestData.php";
        var response = await client.PostAsync(url, formContent);
        var result = await response.Content.ReadAsStringAsync();


        if (!response.IsSuccessStatusCode)
        {
            GD.PrintErr(response.ReasonPhrase);
        }
        else
        {
            GD.Print(result);
            if (callback != null)
                callback(result);
        }
    }

    public async Task FillRolePlayData()
    {
        // _Ready calls this without awaiting, so it returns at once and the data arrives later.
        // Both singletons must exist before DataConnector can be used.
        await WaitForSingletonStart();

        DataConnector.dataConnector.CallApi<RolePlayData>("RolePlayData", new Dictionary<string, string>()
        {
            {"idRolePlay", "1" }
        }, rps => {
            // Only the first returned record is kept, so the response must hold at least one.
            currentRolePlay = rps[0];
            RolePlayDataLoaded = true;
            GD.Print("rolePlayManager ligne 79 :" + currentRolePlay.rule);
        });
    }


    /// <summary>
    /// Polls every 100 ms and has no timeout, so it keeps waiting until both references are set.
    /// </summary>
    private async Task WaitForSingletonStart() 
    {
        while(DataConnector.dataConnector == null || instance == null)
        {
            await Task.Delay(100);
        }
    }

    
}
