namespace Peach.UserManagement.Common.DTO;

/// <summary>A user as the user-management screens list it.</summary>
public class UMUser
{
    public int ID { get; set; }
    public string Username { get; set; }
}
