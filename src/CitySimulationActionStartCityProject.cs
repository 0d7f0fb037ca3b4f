/// <summary>
/// Pays for and starts a city project (a job). A project that cannot be afforded and is not one
/// of the board's normal jobs (a drainer) is dismissed instead, so that it does not wait forever.
/// </summary>
public class CitySimulationActionStartCityProject : CitySimulationAction
{
	public bool shouldDismiss;

	private readonly CityProject _project;

	public CitySimulationActionStartCityProject(CityProject project)
	{
		actionType = ActionType.StartCityProject;
		_project = project;
		canAfford = project != null && (project.Costs == null || InventoryHelper.CheckItems(project.Costs));
		costsHearts = project != null && project.Costs != null && CitySimulationActionBuild.CostsItem(project.Costs.ToArray(), "Hearts");
		shouldDismiss = project != null && !canAfford && project.Type != CityProjectType.Normal;
	}

	public CityProject Project
	{
		get { return _project; }
	}

	public override bool Execute()
	{
		if (_project == null)
		{
			return false;
		}
		if (canAfford)
		{
			CityProject.CityProjectState before = _project.State;
			CityProjectsManager.Instance.SimulatorPayForAndStartCityProject(_project);
			return _project.State != before;
		}
		if (shouldDismiss)
		{
			CityProjectsManager.Instance.SimulatorDismissCityProject(_project);
			return true;
		}
		return false;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", actionType, _project != null ? _project.Type.ToString() : "none");
	}
}
