/*
 * A reminder's day as text, its time of day and an on/off flag. RadioCheckViewModel stores it as
 * JSON.
 */
using System;

namespace MelveLia.Models
{
    public class ReminderModel
    {
        public string ReminderDay { get; set; }
        public TimeSpan ReminderTime { get; set; }
        public bool Active { get; set; }
    }
}
