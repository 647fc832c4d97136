/*
 * Keeps an MRTK slider and a ScrollRect's vertical position in step both ways, and shows the
 * slider only while the content is taller than its page.
 */
using MixedReality.Toolkit.Input;
using MixedReality.Toolkit.UX;
using UnityEngine;
using UnityEngine.UI;

public class SliderScrollHandler : MonoBehaviour
{
    [SerializeField]
    private MixedReality.Toolkit.UX.Slider _slider;

    [SerializeField]
    private PokeInteractor _pokeInteractorLeft;

    [SerializeField]
    private PokeInteractor _pokeInteractorRight;

    [SerializeField]
    private RectTransform _collectionParent;

    [SerializeField]
    private RectTransform _pageParent;

    [SerializeField]
    private ScrollRect _scrollView;


    // Start is called before the first frame update
    void Start()
    {
        _slider?.OnValueUpdated.AddListener(SliderValueUpdated);
        _scrollView?.onValueChanged.AddListener(ScrollViewValueChanged);
    }

    private void Update()
    {

        // Checked every frame: the slider is shown only when the content rect is taller than the
        // page rect, and SetActive runs only when that state changes.
        if (_collectionParent.rect.height > _pageParent.rect.height)
        {
            if (!_slider.isActiveAndEnabled)
                ChangeSliderEnabeled(true);
        }
        else
        {
            if (_slider.isActiveAndEnabled)
                ChangeSliderEnabeled(false);
        }
    }

    public void ChangeSliderEnabeled(bool enable)
    {
        _slider.gameObject.SetActive(enable);
    }

    private void ScrollViewValueChanged(Vector2 eventArg)
    {
        // y is the ScrollRect's normalized vertical position, written straight into the slider
        // value.
        _slider.Value = eventArg.y;
    }

    private void SliderValueUpdated(SliderEventData eventArgs)
    {
        // The slider's new value becomes the normalized vertical scroll position, the reverse of
        // the listener above.
        _scrollView.verticalNormalizedPosition = eventArgs.NewValue;
    }
}
