/*
 * Plain data holder for a piece: its id, name, status text and advice.
 */
namespace GarroVia.Models
{
    public class Piece
    {
        public string Status { get; set; }

        public string PieceName { get; set; }

        public string Advice { get; set; }

        public int Id { get; set; }


    }
  
}
