using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the player's objectives on the environment level: a button stands on each lane node
/// that the game's graph leads into (a lane's goal, a lane's start at a crossing), and the marked
/// ones are the objectives, numbered in the order they were marked (1 = start, the last one the goal).
/// </summary>
public class PlayerObjectivesBuilder : MonoBehaviour
{
    public GameObject objectiveButtonPrefab;

    private GridStateRepository repository;
    private EditorModeManager editorManager;
    private List<PlayerObjectiveButton> buttons = new List<PlayerObjectiveButton>();
    private List<Vector3> shownObjectives;

    void Start()
    {
        repository = FindObjectOfType<GridStateRepository>();
        editorManager = FindObjectOfType<EditorModeManager>();

        foreach (EditorEdge edge in FindObjectsOfType<EditorEdge>())
        {
            // Pedestrian-only edges get no button.
            if (!edge.properties.PedestriansOnly())
            {
                // only a crossing's connections lead into a lane's start
                if (OnCrossing(edge.properties.start))
                {
                    // AddButton ignores a node that already has a button, so an edge end shared by
                    // several edges gets only one.
                    AddButton(edge.properties.start);
                }
                AddButton(edge.properties.goal);
            }
        }
        ShowObjectivesFromState();
        SwitchOn();
    }

    void Update()
    {
        // the map was loaded again (undo, redo): show its objectives
        if (repository.getCurrentGridState().PlayerObjectives != shownObjectives)
        {
            ShowObjectivesFromState();
        }
    }

    private void AddButton(Vector3 node)
    {
        if (FindButton(node) != null)
        {
            return;
        }
        GameObject go = Instantiate(objectiveButtonPrefab);
        go.transform.parent = transform;
        // Only x and y come from the node; FindButton matches on those alone.
        go.transform.position = new Vector3(node.x, node.y, -1);
        PlayerObjectiveButton button = go.GetComponent<PlayerObjectiveButton>();
        button.Initialize();
        // Every button starts unmarked until the state's objectives are shown.
        button.Deactivate();
        buttons.Add(button);
    }

    private bool OnCrossing(Vector3 node)
    {
        foreach (RouteElement element in repository.getCurrentGridState().RouteElements)
        {
            if (element is Crossing && node.x >= element.LowerRight.x && node.x <= element.UpperLeft.x
                && node.y >= element.LowerRight.y && node.y <= element.UpperLeft.y)
            {
                return true;
            }
        }
        return false;
    }

    private PlayerObjectiveButton FindButton(Vector3 node)
    {
        foreach (PlayerObjectiveButton button in buttons)
        {
            Vector3 position = button.transform.position;
            // z is ignored, since an objective keeps its step number in z.
            if (Mathf.Abs(position.x - node.x) < 0.01f && Mathf.Abs(position.y - node.y) < 0.01f)
            {
                return button;
            }
        }
        return null;
    }

    private void ShowObjectivesFromState()
    {
        shownObjectives = repository.getCurrentGridState().PlayerObjectives;
        foreach (PlayerObjectiveButton button in buttons)
        {
            button.Deactivate();
            button.stepNumber = 0;
        }
        // Objectives with no button at their node are left unshown.
        foreach (Vector3 objective in shownObjectives)
        {
            PlayerObjectiveButton button = FindButton(objective);
            if (button != null)
            {
                button.Activate();
                button.stepNumber = (int)objective.z;
            }
        }
    }

    /// <summary>
    /// Writes the marked buttons into the map's objectives, numbered in the order they were marked.
    /// </summary>
    public void UpdateListFromScene(bool saveUndoState)
    {
        if (saveUndoState && editorManager != null)
        {
            // The undo state is saved before the list changes, so undo brings back the previous
            // marks.
            editorManager.SaveUndoState();
        }

        // a button marked just now has no number yet and comes last
        List<PlayerObjectiveButton> marked = new List<PlayerObjectiveButton>();
        foreach (PlayerObjectiveButton button in buttons)
        {
            if (button.IsActive())
            {
                marked.Add(button);
            }
            else
            {
                button.stepNumber = 0;
            }
        }
        // Number 0 sorts as int.MaxValue, so new marks go last. List.Sort is not stable, so
        // several new marks keep no fixed order among them.
        marked.Sort((a, b) => (a.stepNumber == 0 ? int.MaxValue : a.stepNumber).CompareTo(b.stepNumber == 0 ? int.MaxValue : b.stepNumber));

        List<Vector3> objectives = repository.getCurrentGridState().PlayerObjectives;
        // The state's own list is rewritten in place and renumbered from 1, closing gaps: with
        // marks 1, 2, 3 and 2 unmarked, the rest become 1 and 2.
        objectives.Clear();
        for (int i = 0; i < marked.Count; i++)
        {
            marked[i].stepNumber = i + 1;
            Vector3 position = marked[i].transform.position;
            objectives.Add(new Vector3(position.x, position.y, i + 1));
        }
        // The same list is recorded as shown, so Update does not show it again.
        shownObjectives = objectives;
    }

    /// <summary>
    /// Shows the buttons for marking objectives; a click on the grid places no building meanwhile.
    /// </summary>
    public void SwitchOn()
    {
        foreach (PlayerObjectiveButton button in buttons)
        {
            button.gameObject.SetActive(true);
        }
        BuildingAdder adder = FindObjectOfType<BuildingAdder>();
        if (adder != null)
        {
            adder.SetCurrentPrefab(-1);
        }
    }

    /// <summary>
    /// Leaves objective marking (a building was picked).
    /// </summary>
    public void SwitchOff()
    {
        foreach (PlayerObjectiveButton button in buttons)
        {
            button.gameObject.SetActive(false);
        }
    }
}
