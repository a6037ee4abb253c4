namespace BRABEREN.UnitSystem
{
    //basic units converting is determined by predefined operation methods
    //Unit is some concrete basic-unit instance

    /// <summary>
    /// BasicUnit
    /// </summary>
    class Constant
    {
        internal const double micro = 1E-6;
        internal const double milli = 1E-3;
        internal const double centi = 1E-2;
        internal const double deci = 0.1;

        //STANDARD DEFINITION
        internal const double standard = 1;

        internal const double kilo = 1000;  //1e+3
        internal const double IO4 = 1E+4;
        internal const double mega = 1000000;//1e+6
        internal const double IO8 = 1E+8;        //1E+8
        internal const double giga = 1000000000;//1e+9
        /// <summary>
        /// The product 12*inch equals feet to within rounding in double arithmetic.
        /// </summary>
        internal const double inch = 0.025400000000000002; //feet == 12*inch
        internal const double feet = 0.3048; //feet
        /// <summary>
        /// scf is one cubic foot, feet cubed, in m³.
        /// </summary>
        internal const double scf = 0.028316846592000004;
        /// <summary>
        /// stb is one oil barrel of 42 US gallons in m³, i.e. 42 * 0.0037854117840000014.
        /// </summary>
        internal const double stb = 0.15898729492800007;
        internal const double pound = 0.45359237;
        internal const double acre = 4046.85642;
        internal const double hectare = 1e+4;

        internal const double btu = 1054.3503;
        internal const double darcy = 9.86923266716013E-13;
        internal const double gravity = 9.80665;
    }

    [System.Serializable]
    static class BasicUnit
    {
        //***********Section of define BasicPhysicalUnit of Dimensionless Quantities and Ratios

        /// <summary>
        /// Scalar
        /// </summary>
        internal static BasicPhysicalUnit u_scalar = new BasicPhysicalUnit("", 1);

        /// <summary>
        /// Percentage
        /// </summary>
        internal static BasicPhysicalUnit u_pct = new BasicPhysicalUnit("%", Constant.centi);

        //***********Section of define unit of length 長さの定義

        /// <summary>
        /// SI unit meter
        /// </summary>
        internal static BasicPhysicalUnit u_meter = new BasicPhysicalUnit("m", 1);

        //u_centiMeter and u_milliMeter are not standard
        /// <summary>
        /// u_kiloMeter
        /// </summary>
        internal static BasicPhysicalUnit u_kiloMeter = new BasicPhysicalUnit("km", Constant.kilo);

        /// <summary>
        /// U_centiMeter
        /// </summary>
        internal static BasicPhysicalUnit u_centiMeter = new BasicPhysicalUnit("cm", Constant.centi);

        /// <summary>
        /// U_milliMeter
        /// </summary>
        internal static BasicPhysicalUnit u_milliMeter = new BasicPhysicalUnit("mm", Constant.milli);

        /// <summary>
        /// U_microMeter
        /// </summary>
        internal static BasicPhysicalUnit u_microMeter = new BasicPhysicalUnit("μm", Constant.micro);

        /// <summary>
        /// U_feet
        /// </summary>
        internal static BasicPhysicalUnit u_feet = new BasicPhysicalUnit("ft", Constant.feet);

        /// <summary>
        /// U_mile
        /// </summary>
        internal static BasicPhysicalUnit u_mile = new BasicPhysicalUnit("mi", 1609.344);

        /// <summary>
        /// inch
        /// </summary>
        internal static BasicPhysicalUnit u_inch = new BasicPhysicalUnit("in", Constant.inch);

        //***********Section of define unit of time 時間の定義

        /// <summary>
        /// SI unit second
        /// </summary>
        internal static BasicPhysicalUnit u_second = new BasicPhysicalUnit("s", 1);

        /// <summary>
        /// U_minute
        /// </summary>
        internal static BasicPhysicalUnit u_minute = new BasicPhysicalUnit("min", 60);

        /// <summary>
        /// U_hour
        /// </summary>
        internal static BasicPhysicalUnit u_hour = new BasicPhysicalUnit("hr", 3600);

        /// <summary>
        /// U_day
        /// </summary>
        internal static BasicPhysicalUnit u_day = new BasicPhysicalUnit("d", 86400);

        /// <summary>
        /// U_year
        /// </summary>
        internal static BasicPhysicalUnit u_year = new BasicPhysicalUnit("y", 31556995.2);

        //***********Section of define unit of Acreage

        /// <summary>
        /// U_acre
        /// </summary>
        internal static BasicPhysicalUnit u_acre = new BasicPhysicalUnit("acre", Constant.acre);

        //***********Section of define unit of Carea

        /// <summary>
        /// U_hectare
        /// </summary>
        internal static BasicPhysicalUnit u_hectare = new BasicPhysicalUnit("ha", Constant.hectare);





        //***********Section of define unit of Volume

        /// <summary>
        /// U_mL
        /// </summary>
        internal static BasicPhysicalUnit u_mL = new BasicPhysicalUnit("mL", Constant.micro);

        /// <summary>
        /// U_liter
        /// </summary>
        internal static BasicPhysicalUnit u_liter = new BasicPhysicalUnit("L", Constant.milli);

        /// <summary>
        /// U_IO4CubicMeter
        /// </summary>
        internal static BasicPhysicalUnit u_IO4CubicMeter = new BasicPhysicalUnit("10⁴m³", Constant.IO4);

        /// <summary>
        /// U_IO8CubicMeter
        /// </summary>
        internal static BasicPhysicalUnit u_IO8CubicMeter = new BasicPhysicalUnit("10⁸m³", Constant.IO8);

        //***********Section of define unit of Industrial Volume

        /// <summary>
        /// U_gallon
        /// </summary>
        internal static BasicPhysicalUnit u_gallon = new BasicPhysicalUnit("gal", 0.0037854117840000014);

        /// <summary>
        /// U_stb
        /// </summary>
        internal static BasicPhysicalUnit u_stb = new BasicPhysicalUnit("bbl", Constant.stb);

        /// <summary>
        /// U_megaStb
        /// </summary>
        internal static BasicPhysicalUnit u_megaStb = new BasicPhysicalUnit("MMB", Constant.mega * Constant.stb);

        /// <summary>
        /// U_milleScf
        /// </summary>
        internal static BasicPhysicalUnit u_milleScf = new BasicPhysicalUnit("Mscf", Constant.kilo * Constant.scf);

        /// <summary>
        /// U_megaMscf
        /// </summary>
        internal static BasicPhysicalUnit u_megaMscf = new BasicPhysicalUnit("MMscf", Constant.mega * Constant.scf);





        //***********Section of define unit of Mass

        /// <summary>
        /// U_kilogram
        /// </summary>
        internal static BasicPhysicalUnit u_kilogram = new BasicPhysicalUnit("kg", 1);

        /// <summary>
        /// U_ton
        /// </summary>
        internal static BasicPhysicalUnit u_ton = new BasicPhysicalUnit("t", Constant.kilo);

        /// <summary>
        /// U_IO4ton
        /// </summary>
        internal static BasicPhysicalUnit u_IO4ton = new BasicPhysicalUnit("10⁴t", 10000000);

        /// <summary>
        /// U_IO8ton
        /// </summary>
        internal static BasicPhysicalUnit u_IO8ton = new BasicPhysicalUnit("10⁸t", 100000000000);

        /// <summary>
        /// U_gram
        /// </summary>
        internal static BasicPhysicalUnit u_gram = new BasicPhysicalUnit("g", Constant.milli);

        /// <summary>
        /// U_pound
        /// </summary>
        internal static BasicPhysicalUnit u_pound = new BasicPhysicalUnit("lb", Constant.pound);






        //***********Section of define unit of Energy

        /// <summary>
        /// U_Joule
        /// </summary>
        internal static BasicPhysicalUnit u_Joule = new BasicPhysicalUnit("J", 1);

        /// <summary>
        /// U_kiloJoule
        /// </summary>
        internal static BasicPhysicalUnit u_kiloJoule = new BasicPhysicalUnit("kJ", Constant.kilo);

        /// <summary>
        /// U_btu
        /// </summary>
        internal static BasicPhysicalUnit u_btu = new BasicPhysicalUnit("btu", Constant.btu);






        //***********Section of define unit of Force

        /// <summary>
        /// U_newton
        /// </summary>
        internal static BasicPhysicalUnit u_newton = new BasicPhysicalUnit("N", 1);

        /// <summary>
        /// U_dyne
        /// </summary>
        internal static BasicPhysicalUnit u_dyne = new BasicPhysicalUnit("dyne", 1e-5);

        /// <summary>
        /// U_lbf
        /// </summary>
        internal static BasicPhysicalUnit u_lbf = new BasicPhysicalUnit("lbf", 4.4482216152605);





        //***********Section of define unit of Pressure

        /// <summary>
        /// U_megaPascal
        /// </summary>
        internal static BasicPhysicalUnit u_megaPascal = new BasicPhysicalUnit("MPa", Constant.mega);

        /// <summary>
        /// U_kiloPascal
        /// </summary>
        internal static BasicPhysicalUnit u_kiloPascal = new BasicPhysicalUnit("kPa", Constant.kilo);

        /// <summary>
        /// U_bar
        /// </summary>
        internal static BasicPhysicalUnit u_bar = new BasicPhysicalUnit("bar", 100000);

        /// <summary>
        /// U_atm
        /// </summary>
        internal static BasicPhysicalUnit u_atm = new BasicPhysicalUnit("atm", 101325);

        /// <summary>
        /// U_psia
        /// </summary>
        internal static BasicPhysicalUnit u_psia = new BasicPhysicalUnit("psia", 6.89475729316836E3);





        //***********Section of define unit of Temperature

        /// <summary>
        /// U_Kelvin
        /// </summary>
        internal static BasicPhysicalUnit u_Kelvin = new BasicPhysicalUnit("K", 1);

        /// <summary>
        /// U_Celsius
        /// </summary>
        internal static BasicPhysicalUnit u_Celsius = new BasicPhysicalUnit("°C", 1, -273.15);

        /// <summary>
        /// U_Fahrenheit C° = (F°-32)/ 1.8
        /// </summary>
        internal static BasicPhysicalUnit u_Fahrenheit = new BasicPhysicalUnit("°F", 0.5555555555555556, -459.67);

        /// <summary>
        /// U_Rankine
        /// </summary>
        internal static BasicPhysicalUnit u_Rankine = new BasicPhysicalUnit("°R", 0.5555555555555556);

        /// <summary>
        /// U_KelvinDiff U_CelsiusDiff U_FahrenheitDiff U_RankineDiff
        /// </summary>
        internal static BasicPhysicalUnit u_KelvinDiff = new BasicPhysicalUnit("K", 1);
        internal static BasicPhysicalUnit u_CelsiusDiff = new BasicPhysicalUnit("°C", 1);
        internal static BasicPhysicalUnit u_FahrenheitDiff = new BasicPhysicalUnit("°F", 0.5555555555555556);
        internal static BasicPhysicalUnit u_RankineDiff = new BasicPhysicalUnit("°R", 0.5555555555555556);






        //***********Section of define unit of mole

        /// <summary>
        /// U_mole
        /// </summary>
        internal static BasicPhysicalUnit u_mole = new BasicPhysicalUnit("mol", 1);

        /// <summary>
        /// U_kgMole
        /// </summary>
        internal static BasicPhysicalUnit u_kgMole = new BasicPhysicalUnit("kg-M", Constant.kilo);

        /// <summary>
        /// U_lbMole
        /// </summary>
        internal static BasicPhysicalUnit u_lbMole = new BasicPhysicalUnit("lb-M", Constant.pound * Constant.kilo);






        //***********Section of define unit of Viscosity

        /// <summary>
        /// U_cp
        /// </summary>
        internal static BasicPhysicalUnit u_cp = new BasicPhysicalUnit("cp", Constant.milli);





        //***********Section of define unit of permeability

        /// <summary>
        /// U_darcy
        /// </summary>
        internal static BasicPhysicalUnit u_darcy = new BasicPhysicalUnit("D", Constant.darcy);

        /// <summary>
        /// U_milliDarcy
        /// </summary>
        internal static BasicPhysicalUnit u_milliDarcy = new BasicPhysicalUnit("mD", Constant.darcy / 1000);






        //***********Section of define unit of particle content in fluid

        /// <summary>
        /// U_ppm
        /// </summary>
        internal static BasicPhysicalUnit u_ppm = new BasicPhysicalUnit("ppm", Constant.micro);
    }
}
