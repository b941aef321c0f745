/*
 * Rebuilds the list of plugin application tiles each time the object is enabled, and destroys them
 * when it is disabled. Each subfolder of the applications folder under streaming assets gets one
 * prefab instance, parented to the container. Its PluginApp is tracked and then constructed from
 * that folder.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class PopulateAppList : MonoBehaviour
{
    [SerializeField] GameObject ApplicationPrefab;
    [SerializeField] RectTransform ApplicationContainer;
    List<PluginApp> Applications;

    string[] ApplicationList;
    string PathToApps;

    private void OnEnable()
    {
        PathToApps = Application.streamingAssetsPath + "/Plugins/Applications/";
        Applications = new List<PluginApp>();

        // Directory.GetDirectories throws if the applications folder does not exist.
        ApplicationList = Directory.GetDirectories(PathToApps);
        foreach (string appFolder in ApplicationList)
        {
            GameObject obj = Instantiate(ApplicationPrefab);
            obj.transform.SetParent(ApplicationContainer.transform);
            obj.transform.localScale = Vector3.one;
            obj.transform.rotation = obj.transform.parent.rotation;
            PluginApp app = obj.GetComponent<PluginApp>();
            if (app != null)
            {
                Applications.Add(app);
                app.ConstructApp(appFolder);
            }
        }
    }

    private void OnDisable()
    {
        foreach(PluginApp app in Applications)
        {
            Destroy(app.gameObject);
        }
        Applications.Clear();
    }


}
