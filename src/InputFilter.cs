/*
 * Constraints for input modes: allowed target ids, an assignment name that overrides states, and a
 * selection validator.
 */
using System.Collections.Generic;
using com.belvaro;
using UnityEngine;


public class InputFilter
{
    public List<string> AllowedCards { get; set; }
    public string AllowedAssigment { get; set; }
    public InputFilterValidatorDelegate InputFilterValidator { get; set; }

}
