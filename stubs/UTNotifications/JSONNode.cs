// Stand-in for UTNotifications' bundled SimpleJSON: its JSON.Parse (src/UTNotifications/JSON.cs) reaches SimpleJSON's JSONNode.
global using JSONNode = SimpleJSON.JSONNode;
