using System;

namespace EVTARA.FIT.Applications {
    /// <summary>
    /// Useful convenience methods that operate on instances of 
    /// <see cref="IRuntimePropertyScope"/>.
    /// </summary>
    public static class RuntimePropertyScopeExtensions {
        /// <summary>
        /// Gets the value of the property named <paramref name="propertyName"/>
        /// from the scope <paramref name="scope"/>. If the property has not
        /// been defined in the scope at the time this method is called, the
        /// return value will be <c>null</c>.
        /// </summary>
        /// 
        /// <param name="scope">
        /// The scope that contains the property.
        /// </param>
        /// 
        /// <param name="propertyName">
        /// The name of the property whose value should be retrieved from the
        /// scope.
        /// </param>
        /// 
        /// <returns>
        /// If the specified property has not yet been defined in the scope,
        /// returns <c>null</c>. Otherwise, returns the value found in the
        /// scope. See remarks for IRuntimePropertyScope.GetProperty&lt;T>().
        /// </returns>
        /// 
        /// <remarks>
        /// This method is a light wrapper around the IRuntimePropertyScope.GetProperty&lt;T&gt;()
        /// method. Specifically, it's the same as calling GetProperty&lt;string&gt;().
        /// That is, this method delegates to the overload of GetProperty&lt;T&gt;()
        /// with the type argument bound to System.String. Thus the property <em>must</em>
        /// have been set with the type argument bound to System.String, either
        /// through a dedicated call to SetProperty&lt;string&gt;() or through
        /// an implicit call to SetProperty&lt;string&gt;(). Consult the documentation
        /// for IRuntimePropertyScope.GetProperty&lt;T>() for more information.
        /// </remarks>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// <para>Thrown if: <paramref name="scope"/> is null;</para>
        /// <para>or if: <paramref name="propertyName"/> is null.</para>
        /// </exception>
        /// 
        /// <exception cref="System.ObjectDisposedException">
        /// <para>Throw if: <paramref name="scope"/> has been disposed.</para>
        /// </exception>
        public static string GetProperty(this IRuntimePropertyScope scope, string propertyName) {
            return scope.GetProperty<string>(propertyName);
        }

        /// <summary>
        /// Deletes the property named <paramref name="propertyName"/> from
        /// the scope <paramref name="scope"/>.
        /// </summary>
        /// 
        /// <param name="scope">
        /// The scope that contains the property.
        /// </param>
        /// 
        /// <param name="propertyName">
        /// The name of the property to be deleted.
        /// </param>
        /// 
        /// <remarks>
        /// This method is a light wrapper around the IRuntimePropertyScope.ClearProperty&lt;T&gt;()
        /// method. Specifically, it's the same as calling ClearProperty&lt;string&gt;().
        /// That is, this method delegates to the overload of ClearProperty&lt;T&gt;()
        /// with the type argument bound to System.String. Thus the property <em>must</em>
        /// have been set with the type argument bound to System.String, either
        /// through a dedicated call to SetProperty&lt;string&gt;() or through
        /// a calling SetProperty() and having the type argument be inferred
        /// from the SetProperty() call. Consult the documentation for
        /// IRuntimePropertyScope.ClearProperty&lt;T>() for more information.
        /// </remarks>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// <para>Thrown if: <paramref name="scope"/> is null;</para>
        /// <para>or if: <paramref name="propertyName"/> is null.</para>
        /// </exception>
        /// 
        /// <exception cref="System.ObjectDisposedException">
        /// <para>Throw if: <paramref name="scope"/> has been disposed.</para>
        /// </exception>
        public static void ClearProperty(this IRuntimePropertyScope scope, string propertyName) {
            scope.ClearProperty<string>(propertyName);
        }


        /// <summary>
        /// Determines whether a property named <paramref name="propertyName"/>
        /// has been defined in the scope <paramref name="scope"/>.
        /// </summary>
        /// 
        /// <param name="scope">
        /// The scope that contains the property.
        /// </param>
        /// 
        /// <param name="propertyName">
        /// The name of the property.
        /// </param>
        /// 
        /// <returns>
        /// <c>true</c> if the property named <paramref name="propertyName"/> has
        /// been defined in the scope <paramref name="scope"/>, <c>false</c> otherwise.
        /// </returns>
        /// 
        /// <remarks>
        /// This method is a light wrapper around the IRuntimePropertyScope.IsPropertySet&lt;T>()
        /// method. Specifically, it's the same as calling IsPropertySet&lt;string&gt;().
        /// That is, this method delegates to the overload of IsPropertySet&lt;T&gt;()
        /// with the type argument bound to System.String. Thus the property being
        /// checked for <em>must</em> have been set with the type argument bound
        /// to System.String, either through a dedicated call to SetProperty&lt;string&gt;()
        /// or through a calling SetProperty() and having the type argument be
        /// inferred from the SetProperty() call. Consult the documentation for
        /// IRuntimePropertyScope.IsPropertySet&lt;T>() for more information.
        /// </remarks>
        /// 
        /// <exception cref="System.ArgumentNullException">
        /// <para>Thrown if: <paramref name="scope"/> is null;</para>
        /// <para>or if: <paramref name="propertyName"/> is null.</para>
        /// </exception>
        /// 
        /// <exception cref="System.ObjectDisposedException">
        /// <para>Throw if: <paramref name="scope"/> has been disposed.</para>
        /// </exception>
        public static bool IsPropertySet(this IRuntimePropertyScope scope, string propertyName) {
            return scope.IsPropertySet<string>(propertyName);
        }
    }
}
