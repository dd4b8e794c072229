/*
 * Creates one button per drive in container, labelled with the drive's root path; clicking a
 * button makes player scan that root.
 */
using UnityEngine;
using System.IO;
using TMPro;

public class FolderTreeUI : MonoBehaviour
{
    public Transform container;
    public GameObject folderButtonPrefab;
    public AdvancedAudioPlayer player;

    public void BuildDrives()
    {
        foreach(var drive in DriveInfo.GetDrives())
        {
            CreateFolderButton(drive.Name);
        }
    }

    void CreateFolderButton(string path)
    {
        GameObject btn =
            Instantiate(
                folderButtonPrefab,
                container
            );

        btn.GetComponentInChildren<TMP_Text>().text =
            path;

        // Each listener captures its own path, so every button scans its own drive.
        btn.GetComponent<UnityEngine.UI.Button>()
            .onClick.AddListener(() =>
        {
           player.ScanFolder(path);
        });
    }
}
