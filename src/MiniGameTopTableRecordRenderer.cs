/*
 * Fills one high-score row: the rank with a trailing dot, the name and the points, and turns all
 * three labels yellow when the row is marked as the current record.
 */
using UnityEngine;

public class MiniGameTopTableRecordRenderer : MonoBehaviour
{
    public UILabel labelId;
    public UILabel labelName;
    public UILabel labelPoints;

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="points">Points.</param>
    public void SetData(int id, string name, int points, bool highlightCurrent = false)
    {
        this.labelId.text = string.Format("{0}.", id);
        this.labelName.text = name;
        // Concatenating with an empty string turns the integer into its text.
        this.labelPoints.text = string.Empty + points;

        if (highlightCurrent)
        {
            Color color = Color.yellow;
            this.labelPoints.color = this.labelName.color = this.labelId.color = color;
        }
    }
}
