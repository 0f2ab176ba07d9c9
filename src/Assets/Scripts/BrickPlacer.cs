/*
 * Activates its first child and sends that child a Respawn message; ExecuteInEditMode runs the
 * script in the editor.
 */
using UnityEngine;

[SelectionBase]
[ExecuteInEditMode]
public class BrickPlacer : MonoBehaviour
{
    public Vector3 gridSize = new Vector3(1.35f, 0.75f, 1);

    public Vector3 gridShift = new Vector3(0, 0, 0);

    void Start ()
    {
        
    }

    public void Respawn()
    {
        GameObject go = transform.GetChild(0).gameObject;
        go.SetActive(true);
        go.SendMessage("Respawn");
    }

}
