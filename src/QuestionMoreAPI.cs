/*
 * Fetches more quiz questions from question_more.php and maps each element of result.question to a
 * Question with its answers, category, id, percent and text.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class QuestionMoreAPI : APIBase {

	private string session_key;
	
	private List<Question> questionList;

	public QuestionMoreAPI(string session_key)
	{
		this.session_key = session_key;
	}

	public void Start()
	{
		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("session_key", this.session_key);

		CoroutineController.GetInstance().MAStartCoroutine(Start("question_more.php", wwwForm));
	}


	protected override bool ParseData(JSONNode json)
	{
		questionList = new List<Question>();

		for ( int j = 0; j < json["result"]["question"].Count; j++ )
		{
			Question q = new Question();
			q.a = new List<string>();

			// Answers keep the reply's order in q.a, so index positions match the server's list.
			for(int k = 0; k < json["result"]["question"][j]["a"].Count; k++ )
			{
				q.a.Add((string)json["result"]["question"][j]["a"][k]);
			}
			// cat is a raw integer cast to Catogary without any range check.
			q.cat = (Catogary)json["result"]["question"][j]["cat"].AsInt;
			q.id = json["result"]["question"][j]["id"].AsInt;
			q.percent = json["result"]["question"][j]["percent"].AsInt;
			q.q = (string)json["result"]["question"][j]["q"];

			questionList.Add(q);
		}

		return true;
	}

	public List<Question> GetQuestionList()
	{
		return questionList;
	}
}
