/*
 * Opens and closes a named dialog through SVUIManager and first dismisses this object's action bar
 * if one was found. When a new dialog is opened, it raises CoreDialogOpened with the
 * BaseCoreDialog under that dialog. A null or empty name falls back to the default dialog name.
 * The action bar is fetched in Start, so calls made before Start skip the dismissal.
 */
using UnityEngine;

/// <summary>Helper that manages rendering a specified core dialog and providing the action bar with all the necessary data.</summary>
[RequireComponent(typeof(ActionBarController))]
public class CoreDialogController : MonoBehaviour
{
    public delegate void CoreDialogEventHandler(CoreDialogController source, BaseCoreDialog coreDialog);
    /// <summary>
    /// Raised only when OpenCoreDialog actually creates the dialog and finds a BaseCoreDialog in
    /// it, and not when that dialog was already open.
    /// </summary>
    public event CoreDialogEventHandler CoreDialogOpened;

    private const string DEFAULT_CORE_DIALOG_NAME = "CoreDialog";

    private ActionBarController _actionBarController;
 
	// Use this for initialization
	private void Start () 
    {
        _actionBarController = GetComponent<ActionBarController>();
	}

	public void OpenCoreDialog(string dialogName = null)
	{
        if ( _actionBarController != null )
        {
            _actionBarController.DismissActionBar( false );
        }

        if ( string.IsNullOrEmpty( dialogName ) )
        {
            dialogName = DEFAULT_CORE_DIALOG_NAME;
        }

        // An already open dialog with this name is left as it is, so repeated calls neither open a
        // second copy nor raise the event again.
        if ( SVUIManager.Instance.GetOpenDialog( dialogName ) == null )
        {
            GameObject dialogObject = SVUIManager.Instance.OpenDialogByProtoId( dialogName );
            BaseCoreDialog coreDialog = dialogObject.GetComponentInChildren<BaseCoreDialog>( );
            if ( coreDialog != null )
            {
                if ( CoreDialogOpened != null )
                {
                    CoreDialogOpened( this, coreDialog );
                }
            }
            else
            {
                Debug.LogError( "CoreDialogController: Tried to open dialog with name " + dialogName + " but the dialog doesn't have a BaseCoreDialog component! gameobject=" + gameObject.name );
            }
        }
	}

	public void CloseCoreDialog(string dialogName = null)
	{
        if ( _actionBarController != null )
        {
            _actionBarController.DismissActionBar( false );
        }

        if ( string.IsNullOrEmpty( dialogName ) )
        {
            dialogName = DEFAULT_CORE_DIALOG_NAME;
        }
        SVDialog coreDialog = SVUIManager.Instance.GetOpenDialog( dialogName );
        if ( coreDialog != null )
        {
            coreDialog.CloseDialog( false, false );
        }
	}
}
