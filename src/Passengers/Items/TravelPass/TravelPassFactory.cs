using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.Localization;
using Random = UnityEngine.Random;

namespace Passengers.Items.TravelPass
{
    /// <summary>
    /// Creates the travel pass a passenger shows. A TravelPassIncorrect holder (or one with
    /// WholeTravelPassFalsified) gets a pass with at least one falsified field: an expiry date
    /// before the route's current date, someone else's photo, or a wrong variant field (sex and
    /// age on extended passes, passenger type on space passes, allowed items on prehistoric ones).
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/Factories/Travel Pass Factory")]
    public class TravelPassFactory : PassengerItemsFactory
    {
        [SerializeField] private PassengersManagerSocket passengersManagerSocket;
        [SerializeField] private LocalizationManagerSocket localizationManagerSocket;
        [SerializeField] private int maxValidDays = 365;
        [SerializeField] private int maxExpiredDays = 365;
        [SerializeField] private int maxShownAllowedItems = 3;

        private enum Falsifiable { ExpireDate, Avatar, SexOrAge, PassengerType, AllowedItems }

        public override PassengerItem CreateItem(Transform spawnLocation, Passenger holder,
            EventHandler<EventArgs> handler = null)
        {
            var item = Instantiate(itemPrefab, spawnLocation.position, spawnLocation.rotation)
                .GetComponent<TravelPassUnit>();
            item.transform.SetParent(spawnLocation);

            var route = holder.Route;
            var manager = passengersManagerSocket.Instance;
            var currentDate = manager.CurrentDate;
            var yearsCountDown = route.IsTravelPassPrehistoric && !manager.IsEndless;

            var falsified = ChooseFalsified(holder, route);

            var sex = holder.Sex;
            var ageGroup = holder.AgeGroup;
            var passengerType = holder.PassengerType;
            if (falsified.Contains(Falsifiable.SexOrAge))
            {
                if (Random.value < .5f) sex = sex == Sex.Male ? Sex.Female : Sex.Male;
                else ageGroup = OtherValue(ageGroup, AgeGroups.Child, AgeGroups.Adult, AgeGroups.Older);
            }

            if (falsified.Contains(Falsifiable.PassengerType))
            {
                passengerType = OtherValue(passengerType, PassengerTypes.Human, PassengerTypes.Alien,
                    PassengerTypes.Robot, PassengerTypes.Fishman, PassengerTypes.Crustacean);
            }

            var avatar = holder.AvatarPhoto;
            if (falsified.Contains(Falsifiable.Avatar))
            {
                var others = route.PassengerAvatars.Where(a => a != null && a != holder.AvatarPhoto).ToArray();
                avatar = others[Random.Range(0, others.Length)];
            }

            var expireDateFalsified = falsified.Contains(Falsifiable.ExpireDate);
            var days = expireDateFalsified ? -Random.Range(1, maxExpiredDays + 1) : Random.Range(0, maxValidDays + 1);
            var expireDate = ShiftDays(currentDate, days, yearsCountDown);

            var content = new TravelPassEventArgs(holder.FullName, FormatDate(holder.DateOfBirth), avatar,
                FormatDate(expireDate), GetString(sex.ToString()), GetString(ageGroup.ToString()),
                GetString(passengerType.ToString()),
                AllowedItems(holder, route, falsified.Contains(Falsifiable.AllowedItems)));

            item.Initialize(content, expireDate, yearsCountDown, expireDateFalsified,
                falsified.Contains(Falsifiable.Avatar));
            item.ItemTaken += handler;
            return item;
        }

        private static List<Falsifiable> ChooseFalsified(Passenger holder, Routes.Route route)
        {
            var candidates = new List<Falsifiable> { Falsifiable.ExpireDate };
            if (route.PassengerAvatars != null && route.PassengerAvatars.Any(a => a != null && a != holder.AvatarPhoto))
                candidates.Add(Falsifiable.Avatar);
            // The variant field counts only on the pass variant that shows it (prehistoric, then
            // space, then extended, as the hand renders them).
            if (route.IsTravelPassPrehistoric)
            {
                if (ItemSprite(holder, route) != null) candidates.Add(Falsifiable.AllowedItems);
            }
            else if (route.IsTravelPassSpace) candidates.Add(Falsifiable.PassengerType);
            else if (route.IsTravelPassExtended) candidates.Add(Falsifiable.SexOrAge);

            if (holder.WholeTravelPassFalsified)
                return candidates;
            if (holder.PaymentType != PaymentTypes.TravelPassIncorrect)
                return new List<Falsifiable>();

            // At least one field is wrong; each further one with even odds.
            var chosen = new List<Falsifiable> { candidates[Random.Range(0, candidates.Count)] };
            chosen.AddRange(candidates.Where(c => !chosen.Contains(c) && Random.value < .5f));
            return chosen;
        }

        private Sprite[] AllowedItems(Passenger holder, Routes.Route route, bool falsify)
        {
            var own = ItemSprite(holder, route);
            var others = route.AdditionalItemsFactoriesSprites == null
                ? new List<Sprite>()
                : route.AdditionalItemsFactoriesSprites.Select(s => s.Sprite).Where(s => s != null && s != own)
                    .OrderBy(_ => Random.value).ToList();
            var count = Random.Range(1, maxShownAllowedItems + 1);
            var result = others.Take(own != null && !falsify ? count - 1 : count).ToList();
            // A correct pass always allows the item the holder carries.
            if (own != null && !falsify)
                result.Insert(Random.Range(0, result.Count + 1), own);
            return result.ToArray();
        }

        private static Sprite ItemSprite(Passenger holder, Routes.Route route)
        {
            if (holder.AdditionalItemsFactory == null || route.AdditionalItemsFactoriesSprites == null)
                return null;
            return route.AdditionalItemsFactoriesSprites
                .FirstOrDefault(s => s.Factory != null &&
                                     s.Factory.AdditionalItemType == holder.AdditionalItemsFactory.AdditionalItemType)
                .Sprite;
        }

        private LocalizedString GetString(string value) =>
            localizationManagerSocket.Instance.GetInGameString($"{char.ToLowerInvariant(value[0])}{value.Substring(1)}Key");

        private static T OtherValue<T>(T current, params T[] values)
        {
            var others = values.Where(v => !Equals(v, current)).ToArray();
            return others[Random.Range(0, others.Length)];
        }

        private static string FormatDate(DateTime date) => $"{date.Day:00}.{date.Month:00}.{date.Year}";

        /// <summary>
        /// Moves a date by days. On BC routes years count down, so the year change is mirrored.
        /// </summary>
        private static DateTime ShiftDays(DateTime date, int days, bool yearsCountDown)
        {
            var shifted = date.AddDays(days);
            if (!yearsCountDown)
                return shifted;
            var year = date.Year - (shifted.Year - date.Year);
            return new DateTime(year, shifted.Month, Math.Min(shifted.Day, DateTime.DaysInMonth(year, shifted.Month)));
        }
    }
}
