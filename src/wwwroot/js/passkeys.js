// Passkeys: WebAuthn in the browser, with the options and the checks done by the server.
window.peachPasskeys = (function () {
    function post(url, body) {
        return fetch(url, {
            method: 'POST',
            headers: { 'Content-Type': 'application/json', 'RequestVerificationToken': $('input[name="__RequestVerificationToken"]').val() },
            body: body === undefined ? undefined : JSON.stringify(body)
        }).then(r => r.json());
    }

    function finish(result) {
        if (result.succeeded) location.href = result.redirectUrl;
        else showAlert(result.error, 'danger');
    }

    return {
        register: async function (name) {
            const options = PublicKeyCredential.parseCreationOptionsFromJSON(await post('/Account/PasskeyCreationOptions'));
            const credential = await navigator.credentials.create({ publicKey: options });
            finish(await post('/Account/PasskeyRegister', { credentialJson: JSON.stringify(credential), name: name || null }));
        },
        signIn: async function (returnUrl) {
            const options = PublicKeyCredential.parseRequestOptionsFromJSON(await post('/Account/PasskeyRequestOptions'));
            const credential = await navigator.credentials.get({ publicKey: options });
            finish(await post('/Account/PasskeyLogin', { credentialJson: JSON.stringify(credential), returnUrl: returnUrl }));
        }
    };
})();
