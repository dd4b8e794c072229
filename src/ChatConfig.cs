/*
 * Serializable DJ list; each user has a name, password and station array.
 */
using System.Collections.Generic;

[System.Serializable]
public class ChatConfig
{
    public List<DJUser> djs;
}

[System.Serializable]
public class DJUser
{
    public string name;
    public string password;
    public int[] stations;
}
