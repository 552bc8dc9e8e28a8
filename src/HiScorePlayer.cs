/*
 * Fills one leaderboard row with rank, name and score; the rank label is optional and skipped when
 * unassigned.
 */
using UnityEngine;
using EvmeTo;

public class HiScorePlayer : MonoBehaviour {

    public LabelGui sttLabel;
    public LabelGui nameLabel;
    public LabelGui scoreLabel;

    public int stt = 1;

    public void setPlayer(string name, int score)
    {
        nameLabel.setText(name);
        nameLabel.Build();
        scoreLabel.setText(string.Empty + score);
        scoreLabel.Build();
    }

    public void setStt(int stt)
    {
        if (sttLabel != null)
        {
            // E.g. rank 3 shows as "#3".
            sttLabel.setText("#" + stt);
            sttLabel.Build();
        }
    }

    public void SetColor(Color color)
    {
        if (sttLabel != null)
        {
            sttLabel.setColor(color);
        }
        nameLabel.setColor(color);
        scoreLabel.setColor(color);
    }
}
