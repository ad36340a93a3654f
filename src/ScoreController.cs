/*
 * Writes the game-over title and the formatted play time into the two score labels, win or loss.
 */
using UnityEngine;

public class ScoreController : MonoBehaviour
{
    public void updateGameOverText(GSPlayer player, bool isWin, float timeElapsed)
    {
        this.m_titleLabel.text = isWin ? "You win!" : "Game over";
        this.m_timeLabel.text = GSGUI.getTimeString(timeElapsed);
    }

    public UILabel m_titleLabel;
    public UILabel m_timeLabel;
}
