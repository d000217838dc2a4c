/*
 * Keeps the scene references for screenshot work and spawns ScreenshotWorker instances from
 * workerPrefab under workerParent, at most maxWorker of them. Start creates the worker list, so
 * CreateWorker needs Start to have run first.
 */
using de.garneno.EB.Mobile.EARGLE;
using de.garneno.EB.Mobile.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class RestAPI : MonoBehaviour
{
    public GameObject workerPrefab;
    public Transform workerParent;
    public Camera arCamera;
    public Text statusText;
    public Image imageObject;
    public Image imageBackground;
    public Button eargleBtn;
    public Canvas[] canvases;
    public int maxWorker = 3;
    public PhotoTabManager.Status status = PhotoTabManager.Status.IDLE;
    public float imageWidth = 900f;

    private List<ScreenshotWorker> workers;

    private void Start()
    {
        workers = new List<ScreenshotWorker>();
    }

    public void CreateWorker()
    {
        // With maxWorker at 3, the fourth and later calls return without instantiating anything.
        if(workers.Count < maxWorker)
        {
            GameObject workerObj = Instantiate(workerPrefab, workerParent);
            ScreenshotWorker worker = workerObj.GetComponent<ScreenshotWorker>();
            workers.Add(worker);
        }
    }

}
