using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Attach to a list item inside a ScrollRect. It animates the parent's vertical scrollbar until the
/// item sits centred in the viewport.
/// </summary>
public class ScrollViewItemFocus : MonoBehaviour
{
    // Trace la coroutine en cours pour permettre l'annulation.
    private IEnumerator _coroutineFocus;

    /// <summary>
    /// Démarre le recadrage automatique de l'élément dans une fenêtre de défilement.
    /// </summary>
    public void StartFocus()
    {
        // Vérifie si l'objet parent est actif dans la hiérarchie pour éviter les erreurs de coroutine.
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning("GameObject non actif.");
            return;
        }

        // Récupère le composant ScrollRect du parent.
        var scrollRect = GetComponentInParent<ScrollRect>();
        if (scrollRect == null || !scrollRect.IsActive())
        {
            Debug.LogWarning("ScrollRect non trouvé ou inactif dans le parent.");
            return;
        }

        // Annule la coroutine en cours si elle existe.
        if (_coroutineFocus != null)
        {
            StopFocus();
        }

        // Démarre une nouvelle coroutine pour l'animation du recadrage.
        _coroutineFocus = FocusScrollBar(scrollRect);
        // The enumerator is kept so StopFocus can stop this exact run. Only one focus animation
        // runs at a time.
        StartCoroutine(_coroutineFocus);
    }

    /// <summary>
    /// Arrête le processus de recadrage en cours.
    /// </summary>
    public void StopFocus()
    {
        if (_coroutineFocus != null)
        {
            StopCoroutine(_coroutineFocus);
            _coroutineFocus = null;  // Réinitialise la coroutine.
        }
    }

    /// <summary>
    /// Anime le recadrage de la position de la barre de défilement pour centrer l'élément.
    /// </summary>
    private IEnumerator FocusScrollBar(ScrollRect scrollRect)
    {
        // Attend la fin du frame pour garantir que les positions sont mises à jour.
        yield return new WaitForEndOfFrame();

        // Obtient les composants RectTransform pour l'élément et le contenu du ScrollRect.
        var itemRect = GetComponent<RectTransform>();
        var contentRect = scrollRect.content;

        // Vérifie que les composants nécessaires sont présents.
        if (itemRect == null || contentRect == null)
        {
            Debug.LogError("RectTransform ou contenu introuvable.");
            yield break;
        }

        // Récupère les informations sur la position et la hauteur de l'élément et du contenu.
        var itemPosition = itemRect.anchoredPosition.y;
        var itemHeight = itemRect.rect.height;
        var contentHeight = contentRect.rect.height;

        // Calcule la position cible pour centrer l'élément dans la vue.
        float targetPosition = CalculateScrollTarget(itemPosition, itemHeight, contentHeight);

        // Récupère la barre de défilement verticale.
        Scrollbar scrollbar = scrollRect.verticalScrollbar;
        if (scrollbar == null)
        {
            Debug.LogWarning("Scrollbar verticale introuvable dans ScrollRect.");
            yield break;
        }

        // Animation progressive de la barre de défilement jusqu'à la position cible.
        while (Math.Abs(scrollbar.value - targetPosition) > 0.01f)
        {
            // Applique un léger lissage pour éviter les mouvements brusques.
            scrollbar.value = Mathf.Lerp(scrollbar.value, targetPosition, Time.deltaTime * 3f);
            // Each frame closes about 3 × deltaTime of the remaining gap, which is 5% at 60 fps.
            // The approach is exponential, so the loop ends within 0.01 and the value then snaps.
            yield return null;
        }

        // Assure que la barre est bien positionnée à la valeur cible.
        scrollbar.value = targetPosition;
    }

    /// <summary>
    /// Calcule la position cible de la barre de défilement pour centrer l'élément.
    /// </summary>
    /// <param name="itemPosition">Position verticale de l'élément.</param>
    /// <param name="itemHeight">Hauteur de l'élément.</param>
    /// <param name="contentHeight">Hauteur totale du contenu dans ScrollRect.</param>
    /// <returns>Position cible de la barre de défilement.</returns>
    private float CalculateScrollTarget(float itemPosition, float itemHeight, float contentHeight)
    {
        // Without a viewport the scroll view's own rect is the view, as the ScrollRect itself takes it.
        var scrollRect = GetComponentInParent<ScrollRect>();
        var viewportHeight = (scrollRect.viewport ? scrollRect.viewport : (RectTransform)scrollRect.transform).rect.height;

        // Calcule un offset pour centrer l'élément dans la fenêtre de défilement.
        float offset = (viewportHeight - itemHeight) / 2;

        // Normalise la position cible pour la barre de défilement, en tenant compte de la position de l'élément et des dimensions du contenu.
        float targetScrollPosition = 1 - (Math.Abs(itemPosition) - offset) / (contentHeight - viewportHeight);

        // Limite la position de la barre entre 0 et 1 pour éviter les valeurs hors plage.
        return Mathf.Clamp(targetScrollPosition, 0f, 1f);
    }

    /// <summary>
    /// Assure que la coroutine est arrêtée si le composant est désactivé.
    /// </summary>
    private void OnDisable()
    {
        // Clearing the stored reference means a later StartFocus sees no run in progress.
        StopFocus();
    }
}
