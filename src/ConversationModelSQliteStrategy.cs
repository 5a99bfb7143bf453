/*
 * Extends the generic SQLite strategy with one extra column that stores a conversation's condition
 * as JSON text.
 */
using System;
using System.Data;
using DialogueExtensions;
using PixelCrushers.DialogueSystem;


public class ConversationModelSQliteStrategy : SQLiteModelProviderStrategy
{
	public ConversationModelSQliteStrategy(){

	}

    protected override string GetAdditionalColumns() {
        return "conversationCondition";
    }

    protected override string GetAdditionalValues(object model) {
        ConversationModel conversationModel = (ConversationModel)model; 

        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

        stringBuilder.Append("'");
        // Single quotes are doubled so the JSON stays inside one SQL string literal; for example,
        // it's becomes 'it''s'.
        stringBuilder.Append(conversationModel.conversationCondition.ToJson().ToString().Replace("'", "''"));
        stringBuilder.Append("'");


        return stringBuilder.ToString();
    }

    protected override void SetAdditionalValues(DataRow row, object model) {
        // A NULL column leaves the model's condition untouched; otherwise the JSON is parsed into
        // the existing Condition object.
        if (row["conversationCondition"].GetType() == typeof(System.DBNull)) {
            return;
        }

        ((ConversationModel)model).conversationCondition.ParseJson((string)row["conversationCondition"].ToString());
    }
}
