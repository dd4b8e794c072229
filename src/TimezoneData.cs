/*
 * One selectable zone: Id is looked up as a system time zone id, Continent groups the dropdown and
 * City is searched.
 */
using System;

[Serializable]
public class TimezoneData
{
    public string Id;
    public string DisplayName;
    public string Continent;
    public string City;
}
