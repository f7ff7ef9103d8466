/*
 * Holds one question with its hint and accepted answers; Solved checks for an exact match with any
 * answer.
 */
using System.Collections.Generic;

// Formation of the questions, with hints
[System.Serializable]
public class Question
{
    public List<string> answers;
    public string question;
    public string hint;
    public Question()
    {
        answers = new List<string>();
    }

    public bool Solved(string solution)
    {
        return answers.Contains(solution);
    }
}
