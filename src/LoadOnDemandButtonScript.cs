/*
 * Keeps the button interactable only while the save directory holds at least one file, rescanning
 * it every frame; files the load menu would skip still count.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class LoadOnDemandButtonScript : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (InGameSaveManager.BeatCopInDaySavesPath != null)
        {
            string assetPath = InGameSaveManager.BeatCopInDaySavesPath;
            DirectoryInfo info = new DirectoryInfo(assetPath);
            FileInfo[] fileInfo = info.GetFiles();
            GetComponent<Button>().interactable = fileInfo.Length > 0;
        }
    }
}
