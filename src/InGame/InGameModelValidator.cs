/*
 * Checks a level model and reports problems as text. A missing name, or a grid width or height
 * outside 1 up to the grid maximum, is an error and makes the result false. A difficulty outside 1
 * to 10 only adds a warning. Both lists are always created, so callers can read them even when
 * validation passes.
 */
using Assets.scripts.inGame;
using Assets.Scripts.inGame.grid;
using System.Collections.Generic;

namespace InGame
{
    public static class InGameModelValidator
    {
        public static bool ValidateModel(InGameModel model, out List<string> errors, out List<string> warnings)
        {
            var result = true;

            errors = new List<string>();
            warnings = new List<string>();

            // The model must not be null, since its Name is read first. Every check runs, so one
            // call can report several errors together.
            if (string.IsNullOrEmpty(model.Name))
            {
                result = false;
                errors.Add($"Level name is null or empty: {model.Name}");
            }

            if (model.GridWidth < 1
                || model.GridWidth > InGameGrid.MAX_WIDTH)
            {
                result = false;
                errors.Add($"Bad grid width: {model.GridWidth}, min: {1} max: {InGameGrid.MAX_WIDTH}");
            }

            if (model.GridHeight < 1
                || model.GridHeight > InGameGrid.MAX_HEIGHT)
            {
                result = false;
                errors.Add($"Bad grid height: {model.GridHeight}, min: {1} max: {InGameGrid.MAX_HEIGHT}");
            }

            // Example: difficulty 0 adds a warning, but with a valid name and grid size the method
            // still returns true.
            if (model.DifficultLevel < 1 || model.DifficultLevel > 10)
            {
                warnings.Add($"Difficult level is out of range: {model.DifficultLevel}, min: {1} max: {10}");
            }

            return result;
        }
    }
}
