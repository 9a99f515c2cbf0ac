/*
 * One squad member's check-in. RadioCheckViewModel fetches a list of these.
 */
using System;

namespace MelveLia.Models
{
    public class CheckInModel
    {
        public string UserGuid { get; set; }
        public string Nickname { get; set; }
        public DateTime CheckTime { get; set; }
    }
}
