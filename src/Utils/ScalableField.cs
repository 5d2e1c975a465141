/*
 * Rescales a ProBuilder plane and its four border strips, in edit mode as well as at runtime, so
 * the borders keep hugging the plane's edges. Update waits until all five meshes are assigned,
 * then calls Initialize. Initialize caches each mesh's vertices, divides the current scale and
 * bias back out of them, and caches that unscaled result as the base geometry. Refresh then
 * multiplies the base vertices by newScaleX/newScaleZ and rebuilds the plane. It reads the plane's
 * mesh bounds to clamp the border vertices and to place the border transforms. Once all five
 * cached arrays are non-null, Update does no further work.
 */
using UnityEngine;
using UnityEngine.ProBuilder;

namespace Utils
{
    [ExecuteInEditMode]
    public class ScalableField : MonoBehaviour
    {
        [SerializeField] private ProBuilderMesh planeMesh;
        [SerializeField] private ProBuilderMesh frontBorderMesh;
        [SerializeField] private ProBuilderMesh backBorderMesh;
        [SerializeField] private ProBuilderMesh leftBorderMesh;
        [SerializeField] private ProBuilderMesh rightBorderMesh;
        [SerializeField] private float biasX;
        [SerializeField] private float biasZ;
        [SerializeField] private float newScaleX = 1f;
        [SerializeField] private float newScaleZ = 1f;

        /// <summary>
        /// These hold the base vertex positions, with no scale or bias, as captured by
        /// Initialize(false). Refresh always scales from these caches and never from the live mesh,
        /// so repeated refreshes do not compound.
        /// </summary>
        private Vertex[] _planeVertices;
        private Vertex[] _frontBorderVertices;
        private Vertex[] _backBorderVertices;
        private Vertex[] _leftBorderVertices;
        private Vertex[] _rightBorderVertices;

        private bool _changesMade;

        private void Update()
        {
            if (planeMesh == null || frontBorderMesh == null || backBorderMesh == null || leftBorderMesh == null || rightBorderMesh == null)
            {
                return;
            }

            // Filled caches mean initialization has already run; returning here stops the geometry
            // from being unscaled again on every frame.
            if (_planeVertices != null && _frontBorderVertices != null && _backBorderVertices != null && _leftBorderVertices != null && _rightBorderVertices != null)
            {
                return;
            }

            Initialize();
        }

        /// <summary>
        /// With refresh true, the first capture is only transitional. The meshes are unscaled, then
        /// Initialize(false) overwrites the caches with the unscaled geometry, and Refresh
        /// reapplies the current scale.
        /// </summary>
        private void Initialize(bool refresh = true)
        {
            // ToMesh and Refresh push ProBuilder's data into the Unity mesh before the vertices
            // are read.
            planeMesh.ToMesh();
            frontBorderMesh.ToMesh();
            backBorderMesh.ToMesh();
            leftBorderMesh.ToMesh();
            rightBorderMesh.ToMesh();
            planeMesh.Refresh();
            frontBorderMesh.Refresh();
            backBorderMesh.Refresh();
            leftBorderMesh.Refresh();
            rightBorderMesh.Refresh();
            _planeVertices = planeMesh.GetVertices();
            _frontBorderVertices = frontBorderMesh.GetVertices();
            _backBorderVertices = backBorderMesh.GetVertices();
            _leftBorderVertices = leftBorderMesh.GetVertices();
            _rightBorderVertices = rightBorderMesh.GetVertices();
            if (refresh)
            {
                // The plane is divided in both X and Z. The borders get a scaleZ of 1, so only
                // their local x is divided: front and back by the X scale, left and right by the Z
                // scale, matching how Refresh scales them.
                Unscale(planeMesh, newScaleX, newScaleZ, 0);
                Unscale(frontBorderMesh, newScaleX, 1, biasX);
                Unscale(backBorderMesh, newScaleX, 1, biasX);
                Unscale(leftBorderMesh, newScaleZ, 1, biasZ);
                Unscale(rightBorderMesh, newScaleZ, 1, biasZ);
                Initialize(false);
                Refresh(newScaleX, newScaleZ);
            }
        }

        /// <summary>
        /// This is the inverse of the border step in Refresh: it pulls x toward zero by bias, then
        /// divides x by scaleX and z by scaleZ. Example with bias 0.5 and scaleX 2: x of 3 becomes
        /// 2.5, then 1.25. Refresh turns 1.25 back into 2.5 and then, unless clamped, into 3.
        /// Scales must be nonzero.
        /// </summary>
        private static void Unscale(ProBuilderMesh mesh, float scaleX, float scaleZ, float bias)
        {
            Vertex[] vertices = mesh.GetVertices();
            for (int i = 0; i < vertices.Length; i++)
            {
                var position = vertices[i].position;
                position.x -= position.x < 0 ? -bias : bias;
                vertices[i].position = Vector3.Scale(position, new Vector3(1 / scaleX, 1, 1 / scaleZ));
            }

            mesh.SetVertices(vertices);
        }

        private void LateUpdate()
        {
            // The flag is cleared before Refresh, so each time it is set the scale is reapplied
            // only once.
            if (_changesMade)
            {
                _changesMade = false;
                Refresh(newScaleX, newScaleZ);
            }
        }

        /// <summary>
        /// These parameters shadow the serialized fields of the same name.
        /// </summary>
        private void Refresh(float newScaleX, float newScaleZ)
        {
            if (planeMesh == null || _planeVertices == null)
            {
                return;
            }

            Vertex[] newPlaneVertices = new Vertex[_planeVertices.Length];
            Vertex[] newFrontBorderVertices = new Vertex[_frontBorderVertices.Length];
            Vertex[] newBackBorderVertices = new Vertex[_backBorderVertices.Length];
            Vertex[] newLeftBorderVertices = new Vertex[_leftBorderVertices.Length];
            Vertex[] newRightBorderVertices = new Vertex[_rightBorderVertices.Length];
            for (int i = 0; i < _planeVertices.Length; i++)
            {
                // Each new Vertex is built with only a position.
                newPlaneVertices[i] = new Vertex()
                {
                    position = Vector3.Scale(_planeVertices[i].position, new Vector3(newScaleX, 1, newScaleZ))
                };
            }

            planeMesh.SetVertices(newPlaneVertices);
            // The plane must be rebuilt before its bounds are read, because the border math below
            // uses the new plane size.
            planeMesh.ToMesh();
            planeMesh.Refresh();
            var bounds = planeMesh.GetComponent<MeshFilter>().sharedMesh.bounds;
            var boundsSize = bounds.size;
            // Each front/back border x is scaled with the plane width, clamped to half that width,
            // then pushed outward by biasX. Example: base x 4, scale 3, plane width 20 and bias
            // 0.5 give 12, which clamps to 10 and ends at 10.5.
            for (int i = 0; i < _frontBorderVertices.Length; i++)
            {
                var localPosition = Vector3.Scale(_frontBorderVertices[i].position, new Vector3(newScaleX, 1, 1));
                localPosition.x = Mathf.Clamp(localPosition.x, -boundsSize.x / 2, boundsSize.x / 2);
                localPosition.x += localPosition.x < 0 ? -biasX : biasX;
                newFrontBorderVertices[i] = new Vertex()
                {
                    position = localPosition
                };
            }
            
            for (int i = 0; i < _backBorderVertices.Length; i++)
            {
                var localPosition = Vector3.Scale(_backBorderVertices[i].position, new Vector3(newScaleX, 1, 1)); 
                localPosition.x = Mathf.Clamp(localPosition.x, -boundsSize.x / 2, boundsSize.x / 2);
                localPosition.x += localPosition.x < 0 ? -biasX : biasX;
                newBackBorderVertices[i] = new Vertex()
                {
                    position = localPosition
                };
            }
            
            // The left/right borders scale and clamp their local x against the plane's depth
            // (bounds z), using newScaleZ and biasZ.
            for (int i = 0; i < _leftBorderVertices.Length; i++)
            {
                var localPosition = Vector3.Scale(_leftBorderVertices[i].position, new Vector3(newScaleZ, 1, 1));
                localPosition.x = Mathf.Clamp(localPosition.x, -boundsSize.z / 2, boundsSize.z / 2);
                localPosition.x += localPosition.x < 0 ? -biasZ : biasZ;
                newLeftBorderVertices[i] = new Vertex()
                {
                    position = localPosition
                };
            }
            
            for (int i = 0; i < _rightBorderVertices.Length; i++)
            {
                var localPosition = Vector3.Scale(_rightBorderVertices[i].position, new Vector3(newScaleZ, 1, 1));
                localPosition.x = Mathf.Clamp(localPosition.x, -boundsSize.z / 2, boundsSize.z / 2);
                localPosition.x += localPosition.x < 0 ? -biasZ : biasZ;
                newRightBorderVertices[i] = new Vertex()
                {
                    position = localPosition
                };
            }
            
            frontBorderMesh.SetVertices(newFrontBorderVertices);
            backBorderMesh.SetVertices(newBackBorderVertices);
            leftBorderMesh.SetVertices(newLeftBorderVertices);
            rightBorderMesh.SetVertices(newRightBorderVertices);
            frontBorderMesh.ToMesh();
            backBorderMesh.ToMesh();
            leftBorderMesh.ToMesh();
            rightBorderMesh.ToMesh();
            frontBorderMesh.Refresh();
            backBorderMesh.Refresh();
            leftBorderMesh.Refresh();
            rightBorderMesh.Refresh();
            // The borders are moved to the plane's edges, leaving their other axes unchanged. With
            // bounds of 10 by 6: front z is 3, back z is -3, left x is -5 and right x is 5.
            var localPos = frontBorderMesh.transform.localPosition;
            localPos.z = boundsSize.z / 2;
            frontBorderMesh.transform.localPosition = localPos;
            localPos = backBorderMesh.transform.localPosition;
            localPos.z = -boundsSize.z / 2;
            backBorderMesh.transform.localPosition = localPos;
            localPos = leftBorderMesh.transform.localPosition;
            localPos.x = -boundsSize.x / 2;
            leftBorderMesh.transform.localPosition = localPos;
            localPos = rightBorderMesh.transform.localPosition;
            localPos.x = boundsSize.x / 2;
            rightBorderMesh.transform.localPosition = localPos;
        }
    }
}
