/*
 * Holds a user's numeric id, login and database id.
 */
using Godot;

public partial class User
{

    public int Id { get; set; }
    public string Login { get; set; }
    public string IdInDB { get; set; }
}
