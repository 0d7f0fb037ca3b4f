/*
 * Owns the SteeringGrid that Peep.Awake reads through the SVSingleton lookup. The grid object
 * exists from Awake, but only Initialize sizes it, so Initialize must run before cells are read or
 * Render is called. Render paints one texture pixel per cell onto a child quad, colouring vehicles
 * red, peeps yellow and empty cells clear. It then places, rotates and scales the quad to cover
 * the grid's world area.
 */
using UnityEngine;
using SimpleAI.ECS;
using SimpleAI.Navigation;

public class SteeringGridComponent : MonoBehaviour
{
    private SteeringGrid _grid;
    private GameObject  _debugDisplayObject;
    private Texture2D   _debugDisplayTexture;
    private Material    _debugDisplayMaterial;

    // public properties
    public bool         _debugShow = true;
    public Color        m_debugColor = Color.white;

    public SteeringGrid SteeringGrid
    {
        get { return _grid; }
    }

    private void Awake()
    {
        // Created empty here; Initialize supplies its origin, size and cell size.
        _grid = new SteeringGrid();
    }

    public void Initialize(Vector3 origin, int numRows, int numCols, float cellSize, bool show)
    {
        _debugShow = show;
        _grid.Awake(origin, numRows, numCols, cellSize);
    }

    private void Update()
    {
    }

    public void Render(Vector3 centerPosition, float cellSize, Vector3 eulerRotation)
    {
        if (_debugDisplayObject == null)
        {
            // The quad and texture are created on the first Render, using the grid's size at that
            // moment.
            CreateDebugDisplay();
        }

        int numCols = _grid.NumberOfColumns;
        int numRows = _grid.NumberOfRows;

        for (int i = 0; i < numCols; ++i)
        {
            for (int j = 0; j < numRows; ++j)
            {
                SteeringGrid.Cell cell = _grid.CellArray[i, j];
                // A vehicle outranks a peep when a cell holds both.
                if (cell.vehicle != null)
                {
                    _debugDisplayTexture.SetPixel(i, j, Color.red);
                }
                else if (cell.HasPeeps() )
                {
                    _debugDisplayTexture.SetPixel(i, j, Color.yellow);
                }
                else
                {
                    _debugDisplayTexture.SetPixel(i, j, Color.clear);
                }
            }
        }
        
        // Uploads this call's pixel changes to the GPU; without it the quad would keep showing old
        // data.
        _debugDisplayTexture.Apply();

        _debugDisplayObject.transform.position = centerPosition;
        _debugDisplayObject.transform.localRotation = Quaternion.Euler(eulerRotation);
        // Scales the unit quad to the grid's world size; for example, 64 columns with cell size 2
        // gives a width of 128.
        _debugDisplayObject.transform.localScale = new Vector3(numCols * cellSize, numRows * cellSize, 1.0f);
    }

    private void CreateDebugDisplay()
    {
        // One pixel per cell with no mipmaps, and point filtering keeps each cell a sharp block.
        _debugDisplayTexture = new Texture2D(_grid.NumberOfColumns, _grid.NumberOfRows, TextureFormat.ARGB32, false);
        _debugDisplayTexture.filterMode = FilterMode.Point;

        _debugDisplayObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
        _debugDisplayObject.transform.parent = transform;
        _debugDisplayObject.transform.localPosition = Vector3.zero;
        _debugDisplayObject.name = "DebugDisplay";

        _debugDisplayMaterial = new Material(_debugDisplayObject.GetComponent<Renderer>().material);
        // The Transparent/Diffuse shader lets clear cells show the scene beneath.
        _debugDisplayMaterial.shader = Shader.Find("Transparent/Diffuse");
        MeshRenderer meshRenderer = _debugDisplayObject.GetComponent<MeshRenderer>();
        meshRenderer.material = _debugDisplayMaterial;

        _debugDisplayObject.GetComponent<Renderer>().material.mainTexture = _debugDisplayTexture;
    }
}
