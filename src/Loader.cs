/*
 * Starts loading the World scene asynchronously on Start, then every frame shows the progress
 * floored to a whole percent, so 0.456 reads 45%.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class Loader : MonoBehaviour
{
    public AsyncOperation asyncLoad;
    public Text txt;
    public void Start()
    {
        LoadYourAsyncScene();
    }

    public void LoadYourAsyncScene()
    {
        asyncLoad = SceneManager.LoadSceneAsync("World");
    }
    
    public void Update()
    {
        txt.text = "Launching: "+(Mathf.Floor(asyncLoad.progress*100)).ToString()+"%";
    }
}
