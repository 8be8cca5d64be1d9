using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.Enums
{
    /// <summary>
    /// In admin panel make sure the short name is the same name is the same is in nextjs const file
    /// </summary>
    public enum AdsPosition
    {
        /// <summary>
        /// شرکتی که مشخصات مربوط به خودش و را میبیند
        /// </summary>
        [Display(Name = "داشبورد", ShortName = "D1")]
        D1 = 0,

        /// <summary>
        /// The member name and the ShortName differ here, so the front end must use "D1M", not the
        /// member name.
        /// </summary>
        [Display(Name = "داشبورد - موبایل", ShortName = "D1M")]
        DM1 = 1,

        /// <summary>
        /// شرکتی که مشخصات شرکت های دیگر را میبیند
        /// </summary>
        [Display(Name = "مدیریت شرکت", ShortName = "CI1")]
        CI1 = 2,

        /// <summary>
        /// The numeric values are explicit because they may be stored. Do not renumber existing
        /// members.
        /// </summary>
        [Display(Name = "مدیریت شرکت - موبایل", ShortName = "CIM1")]
        CIM1 = 3,

        /// <summary>
        /// صفحه لاگین
        /// </summary>
        [Display(Name = "لاگین", ShortName = "L")]
        L = 4,

        /// <summary>
        /// زیر ردیف تب ها کنار لوگو
        /// </summary>
        [Display(Name = "A1", ShortName = "A1")]
        A1 = 5,

        /// <summary>
        /// پشت تب اول
        /// </summary>
        [Display(Name = "A2", ShortName = "A2")]
        A2 = 6,

        /// <summary>
        /// ستون وسط در صفحه شرکت و تب اول
        /// </summary>
        [Display(Name = "A3", ShortName = "A3")]
        A3 = 7,
        
        /// <summary>
        /// پایین اطلاعات اصلی
        /// </summary>
        [Display(Name = "B1", ShortName = "B1")]
        B1 = 8,

        /// <summary>
        /// ستون وسط در صفحه شرکت و تب اصلی
        /// </summary>
        [Display(Name = "B2", ShortName = "B2")]
        B2 = 9,

        /// <summary>
        /// زیر ردیف وسط زیر جستجوی سریع
        /// </summary>
        [Display(Name = "C", ShortName = "C")]
        C = 10,

        /// <summary>
        /// صفحه اصلی موبایل
        /// </summary>
        [Display(Name = "M", ShortName = "M")]
        M = 11,
    }
}
