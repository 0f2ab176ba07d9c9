/*
 * Builds and simulates a rope made of hinged joint bodies between two rigidbody anchors, and draws
 * it with a LineRenderer. BuildRope, used in the editor, creates jointCount segments under
 * ropeHolder chained from anchor1, plus a final hinge to anchor2. Start caches the joints, their
 * hinges and their start positions once. FixedUpdate copies joint positions into the line on each
 * step and, if anchor2 is inactive, releases the end hinge and fades the line's end. Respawn
 * restores the cached positions and the fade.
 */
using UnityEngine;

// rope is joined to anchor1 and should have anchor2
[ExecuteInEditMode]
public class Rope : MonoBehaviour
{
    public float width;

    public int jointCount;
    public float ropeLength;

    public Transform ropeHolder;
    public Rigidbody2D anchor1, anchor2;
    public GameObject prefJoint;

    private LineRenderer lr;
    private Transform[] joints;
    private HingeJoint2D[] hjs;
    private Collider2D[] colls;
    private HingeJoint2D anchor2hj;
    private Vector3 anchor1InitPosition, anchor2InitPosition;
    private Vector3[] jointsInitPositions;
    /// <summary>
    /// Guards Start so that Respawn can call it again without recaching, which keeps the first
    /// recorded positions.
    /// </summary>
    private bool started;

    private Gradient grad;
    private GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2]
                                {
                                    new GradientAlphaKey(1, 0.0f), 
                                    new GradientAlphaKey(1, 1.0f) 
                                };
    private GradientColorKey[] colorKeys = new GradientColorKey[2]
                                {
                                    new GradientColorKey(Color.white, 0.0f),
                                    new GradientColorKey(Color.white, 1.0f)
                                };

    void Awake()
    {
    }

    void Start()
    {
        if (started == false)
        {
            lr = GetComponent<LineRenderer>();
            lr.sortingLayerName = "Game";
            lr.sortingOrder = 18;
            // One line point per joint, plus one for anchor2.
            lr.positionCount = ropeHolder.childCount + 1;
            joints = new Transform[ropeHolder.childCount];
            hjs = new HingeJoint2D[ropeHolder.childCount];
            colls = new Collider2D[ropeHolder.childCount];
            jointsInitPositions = new Vector3[ropeHolder.childCount];
            anchor1InitPosition = anchor1.transform.position;
            anchor2InitPosition = anchor2.transform.position;

            for (int i = 0; i < ropeHolder.childCount; i++)
            {
                joints[i] = ropeHolder.GetChild(i);
                hjs[i] = joints[i].GetComponent<HingeJoint2D>();
                colls[i] = joints[i].GetComponent<Collider2D>();
                jointsInitPositions[i] = joints[i].position;
            }
            // The second HingeJoint2D on the last joint is the one BuildRope adds to connect to
            // anchor2.
            anchor2hj = joints[ropeHolder.childCount - 1].GetComponents<HingeJoint2D>()[1];
            grad = new Gradient();
            // Pins anchor1 at this object's position by moving it there and setting its
            // TargetJoint2D target.
            anchor1.transform.position = transform.position;
            anchor1.transform.GetComponent<TargetJoint2D>().target = transform.position;
            started = true;
        }
    }

    void FixedUpdate()
    {
        for (int i = 0; i < ropeHolder.childCount; i++)
        {
            lr.SetPosition(i, joints[i].position);
        }
        if (anchor2.gameObject.activeSelf)
        {
            lr.SetPosition(ropeHolder.childCount, anchor2.transform.position);
        }
        else
        {
            anchor2hj.enabled = false;
            lr.SetPosition(ropeHolder.childCount, joints[ropeHolder.childCount - 1].position);
            // Alpha falls at 1 per second, so the end fades out in about 1 s; after that the key's
            // time slides toward 0.01, so the transparent part spreads back along the line toward
            // its start.
            alphaKeys[1].alpha = Mathf.MoveTowards(alphaKeys[1].alpha, 0, Time.fixedDeltaTime * 1);
            if (alphaKeys[1].alpha < float.Epsilon)
            {
                alphaKeys[1].time = Mathf.MoveTowards(alphaKeys[1].time, 0.01f, Time.fixedDeltaTime * 1);
            }
            grad.SetKeys(colorKeys, alphaKeys);
            lr.colorGradient = grad;
        }
    }

    public void DestroyRope()
    {
        while (ropeHolder.childCount > 0)
        {
            GameObject child = ropeHolder.GetChild(0).gameObject;
            if (Application.isPlaying)
            {
                child.transform.SetParent(null);
                Destroy(child);
            }
            else
                DestroyImmediate(child);
        }
    }

    public void BuildRope() // works only in editor
    {
        DestroyRope();
        lr = GetComponent<LineRenderer>();
        lr.sortingLayerName = "Game";
        lr.sortingOrder = 18;
        lr.positionCount = jointCount + 1;
        HingeJoint2D hj;
        GameObject obj;
        CapsuleCollider2D coll;

        Vector3 actPos = anchor1.transform.position;
        Rigidbody2D parentRb = anchor1;
        // Worked example: ropeLength 2 and jointCount 4 give pieces of 0.5, and capsules of width
        // by 0.5 + width, offset down by 0.25, each hinged at (0, -0.5) of the joint above.
        float pieceLength = ropeLength / jointCount;
        Vector2 actSize = new Vector2(width, pieceLength + width);
        Vector2 actOffset = new Vector2(0, -pieceLength / 2);
        Vector2 connAnchor = new Vector2(0, -pieceLength);
        for (int i = 0; i < jointCount; i++)
        {
            lr.SetPosition(i, actPos);
            obj = Instantiate(prefJoint, actPos, Quaternion.identity, ropeHolder);
            obj.name = "Joint (" + i + ")";
            hj = obj.GetComponent<HingeJoint2D>();
            coll = obj.GetComponent<CapsuleCollider2D>();
            hj.connectedBody = parentRb;
            hj.autoConfigureConnectedAnchor = false;
            // The first joint hangs from anchor1's own origin, and later ones hang from the lower
            // end of the previous segment.
            if (i > 0)
                hj.connectedAnchor = connAnchor;
            else
                hj.connectedAnchor = Vector2.zero;
            coll.size = actSize;
            coll.offset = actOffset;
            parentRb = obj.GetComponent<Rigidbody2D>();
            actPos = obj.transform.position;
            actPos.y -= pieceLength;
        }
        anchor2.transform.position = actPos;
        lr.SetPosition(ropeHolder.childCount, anchor2.transform.position);
        // This extra hinge sits at the bottom of the last segment and attaches at (0, 0.1) in
        // anchor2's space.
        hj = ropeHolder.GetChild(ropeHolder.childCount - 1).gameObject.AddComponent<HingeJoint2D>();
        hj.connectedBody = anchor2;
        hj.autoConfigureConnectedAnchor = false;
        hj.anchor = new Vector2(0, -pieceLength);
        hj.connectedAnchor = new Vector2(0, 0.1f);
    }

    public void Respawn()
    {
        Start();
        // The first child of this object is reactivated and asked to run its own Respawn.
        GameObject cluster = transform.GetChild(0).gameObject;
        cluster.SetActive(true);
        cluster.SendMessage("Respawn");
        anchor1.transform.position = anchor1InitPosition;
        anchor1.transform.rotation = Quaternion.identity;
        anchor2.transform.position = anchor2InitPosition;
        anchor2.transform.rotation = Quaternion.identity;
        for (int i = 0; i < ropeHolder.childCount; i++)
        {
            joints[i].position = jointsInitPositions[i];
            joints[i].rotation = Quaternion.identity;
        }
        // Restores full alpha and the end key's time, so the whole line is visible again.
        alphaKeys[1].alpha = 1;
        alphaKeys[1].time = 1;
        grad.SetKeys(colorKeys, alphaKeys);
        lr.colorGradient = grad;
        anchor2hj.enabled = true;
    }
}
