/*
 * Gives an animated UI object cached access to its Graphic, CanvasGroup and MapAttacher, which
 * timelines use when applying keys. The canvas group and map attacher getters add the component
 * when it is missing, so reading them can change the object. The graphic getter only looks the
 * component up and may return null.
 */
using UnityEngine;
using UnityEngine.UI;

public class EasyPlayer : UIMonoBehaviour
{
    private Graphic _graphic;
    public Graphic graphic
    {
        get
        {
            // Unity's truthiness check also treats a destroyed component as missing, so it is
            // looked up again.
            if (_graphic)
            {
                return _graphic;
            }
            _graphic = GetComponent<Graphic>();
            return _graphic;
        }
    }

    /// <summary>
    /// Null when the graphic is not an Image.
    /// </summary>
    public Image image { get { return graphic as Image; } }

    private CanvasGroup _canvasGroup;
    public CanvasGroup canvasGroup
    {
        get
        {
            if (_canvasGroup)
            {
                return _canvasGroup;
            }
            _canvasGroup = GetComponent<CanvasGroup>();
            if (!_canvasGroup)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            return _canvasGroup;
        }
    }

    private MapAttacher _mapAttacher;
    public MapAttacher mapAttacher
    {
        get
        {
            if (_mapAttacher)
            {
                return _mapAttacher;
            }
            _mapAttacher = GetComponent<MapAttacher>();
            if (!_mapAttacher)
            {
                _mapAttacher = gameObject.AddComponent<MapAttacher>();
            }
            return _mapAttacher;
        }
    }
}
