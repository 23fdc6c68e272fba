/*
 * Displays the current quest title, description and distance, plus a short-lived notification that
 * hides itself after notificationDuration. Null text fields are skipped.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class QuestUI : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI distanceText;
    public TextMeshProUGUI notificationText;

    public float notificationDuration = 1.5f;

    public void SetStep(string title, string desc, bool showDistance)
    {
        if (titleText) titleText.text = title;
        if (descriptionText) descriptionText.text = desc;
        if (distanceText) distanceText.gameObject.SetActive(showDistance);
    }

    public void SetDistance(float d)
    {
        // Rounded to whole metres, so 3.6 becomes "4 м".
        if (distanceText) distanceText.text = $"{Mathf.RoundToInt(d)} м";
    }

    public void ShowNotification(string msg)
    {
        if (!notificationText) return;
        // Stops the earlier message's pending hide, so it cannot cut this one short; NotifyRoutine
        // is the only coroutine this component starts.
        StopAllCoroutines();
        StartCoroutine(NotifyRoutine(msg));
    }

    IEnumerator NotifyRoutine(string msg)
    {
        notificationText.text = msg;
        notificationText.gameObject.SetActive(true);
        yield return new WaitForSeconds(notificationDuration);
        notificationText.gameObject.SetActive(false);
    }

    public void Clear()
    {
        if (titleText) titleText.text = "";
        if (descriptionText) descriptionText.text = "";
        if (distanceText) distanceText.gameObject.SetActive(false);
    }
}
