namespace cybevex
{
    public class Proste
    {
        // The value made safe to stand between single quotes in SQL
        public string ReplaceAmrykany(string s)
        {
            return (s ?? "").Replace("'", "''");
        }
    }
}
