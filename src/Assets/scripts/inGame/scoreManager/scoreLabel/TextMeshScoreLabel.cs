/*
 * Score label drawn through a TextMesh: the score is shown as plain integer text, and color
 * changes go straight to the mesh.
 */
using UnityEngine;

namespace Assets.scripts.inGame.scoreManager.scoreLabel
{
	public class TextMeshScoreLabel : ScoreLabel 
	{
		public TextMesh _textMesh;
		public Color _defaultColor;
        
        public override void setColor(Color color)
        {
            _textMesh.color = color;
        }
        
        public override Color? getColor()
        {
            return _textMesh.color;
        }

		protected override void onChangeScoreValue(
			int currentScore,
			int prevScoreValue
		){
			_textMesh.text = currentScore.ToString();
		}

		protected override void onBusy()
    	{
       		base.onBusy();
			// Each onBusy puts the mesh back to _defaultColor, clearing any earlier setColor.
			_textMesh.color = _defaultColor;            
    	}
	}
}
