/*
 * Locks the cursor when loaded, frees it only while Left Alt is held, and reloads the active scene
 * when R is pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MouseLock : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }
    void Awake()
    {
        Cursor.lockState = CursorLockMode.Locked;
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftAlt))
        {
            Cursor.lockState = CursorLockMode.None;
        }
        else if (Input.GetKeyUp(KeyCode.LeftAlt))
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        if (Input.GetKeyDown(KeyCode.R)) 
        {
            RestartCurrentScene();
        }
    }
    /// <summary>
    /// Loading the active scene again by its name replaces it, so every object in it starts over.
    /// </summary>
    void RestartCurrentScene()
    {
        // 获取当前场景的名称
        string sceneName = SceneManager.GetActiveScene().name;

        // 加载当前场景，实现重启
        SceneManager.LoadScene(sceneName);
    }
}
